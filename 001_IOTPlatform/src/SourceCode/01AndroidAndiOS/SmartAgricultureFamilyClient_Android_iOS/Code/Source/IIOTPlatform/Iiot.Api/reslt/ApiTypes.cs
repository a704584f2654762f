/*
 * Declares a second set of response envelopes in the reslt namespace. Result, EntityResult,
 * ArrayResult, ListResult and PageResult repeat the Status/Msg/Result layout of the Iiot.Api
 * types, and ListResult again starts with an empty list. UserResult here uses lowercase member
 * names.
 */
using System.Collections.Generic;

namespace Iiot.Api.reslt
{
    public class Result
    {
        public int Status { get; set; }
        public string Msg { get; set; }
    }
    public class EntityResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public T Result { get; set; }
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
        /// Starts as an empty list rather than null.
        /// </summary>
        public IList<T> Result { get; set; } = new List<T>();
    }
    public class PageResult<T>
    {
        public int Status { get; set; }
        public string Msg { get; set; }
        public int PageCount { get; set; }
        public int RecordCount { get; set; }
        public T[] Result { get; set; }
    }
    public class UserResult
    {
        /// <summary>
        /// Lowercase names differ from Iiot.Api.UserResult, so code written against one type cannot
        /// use the other without renaming members.
        /// </summary>
        public int status { get; set; }
        public string msg { get; set; }
        public Models.User result { get; set; }
    }
}
