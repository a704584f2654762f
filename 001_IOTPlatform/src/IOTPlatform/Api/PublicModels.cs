/*
 * Response shapes for a Baidu Map location lookup and for one-hour and three-hour weather
 * forecasts, nested as plain value classes.
 */
namespace Iiot.Api
{
	#region 百度地图接口结果
	public class BaiduMapLocationResult<T>
	{
		public int Status { get; set; }
		public BaiDuMapLocationModel Result { get; set; }
	}
	public class BaiDuMapLocationModel
	{
		/// <summary>
		/// Location nests the Lng/Lat pair as doubles, and Address nests the per-level address
		/// parts; both use the lower-case type names as they stand.
		/// </summary>
		public location Location { get; set; }
		public string Formatted_address { get; set; }
		public string Business { get; set; }
		public addressComponent Address { get; set; }
		public int[] Pois { get; set; }
		public int[] PoiRegions { get; set; }
		public string Sematic_description { get; set; }
		public int CityCode { get; set; }
	}
	public class location
	{
		public double Lng { get; set; }
		public double Lat { get; set; }
	}
	public class addressComponent
	{
		public string Country { get; set; }
		public int Country_code { get; set; }
		public string Country_code_iso { get; set; }
		public string Country_code_iso2 { get; set; }
		public string Province { get; set; }
		public string City { get; set; }
		public int City_Levvl { get; set; }
		public string District { get; set; }
		public string Town { get; set; }
		public string Town_Code { get; set; }
		public string Adcode { get; set; }
		public string Street { get; set; }
		public string Street_number { get; set; }
		public string Direction { get; set; }
		public string Distance { get; set; }
	}

	#endregion

	#region 阿里云天气接口结果
	public class XJOneHourWeatherData
	{
		/// <summary>
		/// Both the one-hour and three-hour data use XJWeatherModel elements, and each keeps
		/// last_update as a raw string.
		/// </summary>
		public XJWeatherModel[] hourly_fcsts { get; set; }
		public string last_update { get; set; }
	}


	/// <summary>
	/// Only the three-hour data has a Status envelope here, the same shape as
	/// BaiduMapLocationResult.
	/// </summary>
	public class XJThreeHourWeatherResult
	{
		public int Status { get; set; }
		public XJThreeHourWeatherData Result { get; set; }
	}
	public class XJThreeHourWeatherData
	{
		public XJWeatherModel[] th_hours { get; set; }
		public string last_update { get; set; }
	}
	#endregion
}
