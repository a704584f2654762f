/*
 * One list-item model for LED devices, holding settable device fields plus a computed GroupName.
 */
namespace IOTPlatform.Api.Models
{
	public class LEDDevicesListItemModel
	{
		private string m_GroupName = "字符分区";
		public int Datevalue { get; set; }
		/// <summary>
		/// Rebuilt on each read as the fixed m_GroupName prefix followed by Datevalue's digits, so
		/// Datevalue 3 appends "3"; there is no setter.
		/// </summary>
		public string GroupName { get => m_GroupName + Datevalue.ToString(); }
		public int Id { get; set; }
		public string Name { get; set; }
		public string ComCode { get; set; }
		public int Lng { get; set; }
		public int Lat { get; set; }
		public string Address { get; set; }
		public string DeviceType { get; set; }
		public bool OffAlm { get; set; }
		public bool DevAlm { get; set; }
		public bool DatAlm { get; set; }
		public string Time { get; set; }
		public string Image { get; set; }
		public string Group { get; set; }
		public string Path { get; set; }
		public int VideoId { get; set; }
	}
}
