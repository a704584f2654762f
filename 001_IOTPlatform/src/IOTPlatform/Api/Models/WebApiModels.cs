/*
 * Data-transfer classes for the web API: alarm counts, device types carrying a latest point
 * reading, an upload result, points, point templates, and questions with their categories. They
 * only hold values, and none of them validates its input or links to another. Times are kept as
 * strings, so their format is whatever the sender used. FileNameResult exposes public fields
 * instead of properties, so a serializer that reads only properties will skip them.
 */
using System.ComponentModel;

namespace Iiot.Api.Models
{
	public class AlarmSummary
	{
		public int Count { get; set; }
		public int Rsm { get; set; }
		public int Ack { get; set; }
	}

	public class DeviceType
	{
		public DeviceType()
		{
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public string ComCode { get; set; }
		public string Image { get; set; }
		public string Description { get; set; }
		public string CreatedTime { get; set; }
		public int DataType { get; set; }
		public int SingnalType { get; set; }
		public bool OffAlm { get; set; }
		public int PointId { get; set; }
		public string PointName { get; set; }
		public string UpdateTime { get; set; }
		public string Value { get; set; }
		/// <summary>
		/// Defaults to an empty string, not null, so an unassigned unit can be appended to a value
		/// without a null check.
		/// </summary>
		public string Unit { get; set; } = string.Empty;
		public int VideoId { get; set; }
		public int Power { get; set; }
		public int Signal { get; set; }
	}
	public class FileNameResult
	{
		public string status;
		public string msg;
		public string filename;
	}
	public class Point
	{
		public Point()
		{
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public short SignalType { get; set; }
		public short DataType { get; set; }
		public short RwMode { get; set; }
		public string Value { get; set; }
		public string UpdateTime { get; set; }
		/// <summary>
		/// Same empty-string default as DeviceType.Unit.
		/// </summary>
		public string Unit { get; set; } = string.Empty;
		public int OpenSpan { get; set; }
	}
	public sealed class PointTemplet
	{

		public PointTemplet()
		{
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public short SignalType { get; set; }
		public string Register { get; set; }
		public short RegisterLength { get; set; }
		public short DataType { get; set; }
		public short RwMode { get; set; }
		public short Store { get; set; }
		public string Unit { get; set; }
		public short DecNumber { get; set; }
		public string FFormula { get; set; }
		public string BFormula { get; set; }
		public string Description { get; set; }
		public string CreatedTime { get; set; }
	}
	public class Question
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Category { get; set; }
		public string Content { get; set; }
		public string Attachment { get; set; }
		/// <summary>
		/// IsReply, Reply, ReplyId and ReplyTime are independent properties; nothing here keeps
		/// them in step, so callers set them together.
		/// </summary>
		public bool IsReply { get; set; }
		public string Reply { get; set; }
		public int UserId { get; set; }
		public int ReplyId { get; set; }
		public string SubmitTime { get; set; }
		public string ReplyTime { get; set; }
		public string Description { get; set; }
	}
	public class QuestionCategory
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
