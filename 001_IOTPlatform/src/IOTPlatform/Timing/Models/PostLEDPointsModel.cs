/*
 * A one-property model carrying only an integer RegionId.
 */
namespace Iiot.Timing.Models
{
	public class PostLEDPoints
	{
		public int RegionId { get; set; }
	}
}
