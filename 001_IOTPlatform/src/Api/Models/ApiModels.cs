/*
 * Plain data holders with auto-properties and no logic: a data template summary with a point
 * count, an hourly record of condition, humidity, pressure and similar readings, and a group entry
 * pairing a name and path with an id.
 */
namespace IOTPlatform.Api.Models
{
	public class DataTempletModel
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int PointCount { get; set; }
		public string Description { get; set; }
		public string CreatedTime { get; set; }
	}


	public class Hourly
	{
		public string Condition { get; set; }
		public int ConditionId { get; set; }
		public string Date { get; set; }
		public int Hour { get; set; }
		public int Humidity { get; set; }
		public int IconDay { get; set; }
		public int IconNight { get; set; }
		public int Pop { get; set; }
		public int Pressure { get; set; }
		/// <summary>
		/// Qpf is the only fractional reading here; the other hourly readings are whole integers.
		/// </summary>
		public double Qpf { get; set; }
		public int RealFeel { get; set; }
		public int Snow { get; set; }
	}



	public class GroupListViewModel
	{
		public string name { get; set; }
		public string path { get; set; }
		public int id { get; set; }
	}
}
