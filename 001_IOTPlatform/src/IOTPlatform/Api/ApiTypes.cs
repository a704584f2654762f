/*
 * Defines the response envelopes that the platform's HTTP client deserializes into. Most pair an
 * int Status and a Msg with a payload, which may be a single value, an array, a list or a page.
 * The video and ArrayData shapes carry Code in place of Status. Two reverse-geocoding results wrap
 * a formatted address. XJWeatherModel builds ready-to-display labels as four of its weather values
 * are assigned, so one assignment fills both the raw field and its label.
 */
namespace Iiot.Api
{
    public class Result
    {
        public int Status { get; set; }
        public string Msg { get; set; }
    }
    /// <summary>
    /// Same Status/Msg envelope as Result, but the payload is a bare int.
    /// </summary>
    public class ResultTypr
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public int Result { get; set; }
    }
    /// <summary>
    /// Generic envelope for one object. Result stays default(T), for example null for a class,
    /// until something assigns it.
    /// </summary>
    public class EntityResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public T Result { get; set; }
    }
    /// <summary>
    /// Its fields are named Code and Data rather than Status and Result, unlike the other array
    /// envelope below.
    /// </summary>
    public class ArrayData<T>
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public T[] Data { get; set; }
    }
    public class VideoInit
    {
        public int Code { get; set; }
        public string Msg { get; set; }
    }
    /// <summary>
    /// Token response: Data holds the access token and its expiry time, both kept as raw strings
    /// without parsing.
    /// </summary>
    public class VideoToken
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public VideoData Data { get; set; }
    }
    public class VideoData
    {
        public string accessToken { get; set; }
        public string expireTime { get; set; }
    }
    public class ArrayResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public T[] Result { get; set; }
    }
    public class ListResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Starts as an empty list, so reading Result gives null only if something has explicitly
        /// assigned null to it.
        /// </summary>
        public System.Collections.Generic.IList<T> Result { get; set; } = new System.Collections.Generic.List<T>();
    }
    public class PageResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Paging totals sit beside the current page's items, which are held in Result.
        /// </summary>
        public int PageCount { get; set; }
        public int RecordCount { get; set; }
        public T[] Result { get; set; }
    }
    public class UserResult
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public Models.User Result { get; set; }
    }
    public class AmapLocationResult<T>
    {
        public int Status { get; set; }
        public RegeocodeModel Regeocode { get; set; }
        public string Info { get; set; }
        public string Infocode { get; set; }
    }
    public class GaodeMapLocationResult<T>
    {
        /// <summary>
        /// Status is a string here, whereas AmapLocationResult keeps it as an int.
        /// </summary>
        public string Status { get; set; }
        public string Info { get; set; }
        public string Infocode { get; set; }
        public RegeocodeModel Regeocode { get; set; }
    }
    public class RegeocodeModel
    {
        public string Formatted_address { get; set; }
    }
    /// <summary>
    /// Weather reading whose setters for wind class, wind direction, rainfall and feels-like
    /// temperature also write a display label. The labels are plain settable properties too, so a
    /// direct assignment to one holds only until its source property is set again.
    /// </summary>
    public class XJWeatherModel
    {
        private string m_feili = string.Empty;
        private string m_dir = string.Empty;
        private double m_prec;
        private int m_like;

        public string Text { get; set; }
        public string Code { get; set; }
        public int Temp_fc { get; set; }
        public string Wind_class 
        { 
            get => m_feili;
            set 
            {
                m_feili = value;
                // Wind class label with two spaces after the prefix: Wind_class "3" gives
                // ClassString "风力  3".
                ClassString = "风力  " + m_feili;
            }
        }
        public double Wind_speed { get; set; }
        public string Wind_dir 
        {
            get => m_dir;
            set 
            {
                m_dir = value;
                Dirstring = "风向  " + m_dir;
            }
        }
        public int Wind_angle { get; set; }
        public int Rh { get; set; }
        public double Prec 
        {
            get => m_prec;
            set 
            {
                m_prec = value;
                // Rainfall label. Prec 2.5 gives "降雨量  2.5mm", and the double is turned into text
                // with the current culture through string concatenation.
                Preestring = "降雨量  " + m_prec + "mm";
            }
        }
        public int Pressure { get; set; }
        public int Clouds { get; set; }
        public int Feels_like 
        {
            get => m_like;
            set
            {
                m_like = value;
                // The feels-like label keeps a leading space, so 18 gives " 气温  18°C".
                Like = " 气温  " + m_like + "°C";
            }
        }
        public string Data_time { get; set; }
        public string Local_date { get; set; }
        public string Local_image { get; set; }
        public string Local_time { get; set; }
        /// <summary>
        /// Derived labels start as null, not empty, until their source property is first assigned.
        /// </summary>
        public string Preestring { get; set; }
        public string Like { get; set; }
        public string Dirstring { get; set; }
        public string ClassString { get; set; }
        
    }
}
