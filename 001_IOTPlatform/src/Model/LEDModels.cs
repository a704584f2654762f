/*
 * TwoWayControlList is a bindable row for a device with up to six points: setting Power or Signal
 * picks an icon file name and a text label, and setting Value through Value6 turns the string into
 * a boolean when SignalType is 0. Because that check reads SignalType at set time, SignalType has
 * to be assigned before the values. Only the Value setter raises PropertyChanged, and only for
 * BooleanValue. The ElectricName properties cut a fixed slice out of the point names, and Movie is
 * a plain item with no notification.
 */
using System.ComponentModel;
using IOTPlatform.Services;

namespace IOTPlatform.Model
{
	public class TwoWayControlList : INotifyPropertyChanged
	{
		#region 属性
		public int Id { get; set; }
		public int DeviceTypeId { get; set; }
		public int VideoId { get; set; }
		public string Name { get; set; }
		public string PointName { get; set; }
		public int SignalType { get; set; }
		public int PointId { get; set; }
		public int PointIdTwo { get; set; }
		public int PointIdThree { get; set; }
		public int PointIdFour { get; set; }
		public int PointIdFive { get; set; }
		public int PointIdSix { get; set; }
		public int DataType { get; set; }
		public string DevImage { get; set; }
		public string DeviceType { get; set; }
		public bool OffAlm { get; set; }
		public string Code { get; set; }
		public string LastDate { get; set; } 
		public int RwMode { get; set; }

		private int m_power;
		public int Power
		{
			get
			{
				return m_power;
			}
			set
			{
				m_power = value;
				// Only 0, 1 and 2 are mapped; any other value is stored but leaves PowerString and
				// PowerTest as they were, null if never set.
				switch (m_power)
				{
					case 0:
						{
							PowerString = "BatteryN.png";
							PowerTest = "低";
						}
						break;
					case 1:
						{
							PowerString = "BatteryW.png";
							PowerTest = "正常";
						}
						break;
					case 2:
						{
							PowerString = "BatteryF.png";
							PowerTest = "充足";
						}
						break;
					default:
						break;
				}
			}
		}
	
		public string PowerTest { get; set; }
		public string PowerString { get; set; }

		private int m_signal;
		public int Signal
		{
			get
			{
				return m_signal;
			}
			set
			{
				m_signal = value;
				// For example -85 selects signalF.png, -100 falls within -120 to -90 and selects
				// signalW.png, and -130 selects signalN.png.
				if (m_signal > -90)
				{
					SignalString = "signalF.png";
					SignalTest = "强";
				}
				else if (m_signal <= -90 && m_signal >= -120)
				{
					SignalString = "signalW.png";
					SignalTest="正常";
				}
				else
				{
					SignalString = "signalN.png";
					SignalTest = "弱";
				}
			}
		}
		public string SignalString { get; set; }
		public string SignalTest { get; set; }
		public string UpdateTime { get; set; }
		public int Id2 { get; set; }
		public int OrderNo { get; set; }

		public bool BooleanValue { get; set; }
		public bool BooleanValueTwo { get; set; }
		public bool BooleanValueThree { get; set; }
		public bool BooleanValueFour { get; set; }
		public bool BooleanValueFive { get; set; }
		public bool BooleanValueSix { get; set; }

		private string m_value;
		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
				if (SignalType == 0)
				{
					// Any string other than "0", including null or empty, counts as true.
					BooleanValue = m_value == "0" ? false : true;
				}
				// Raised on every set, even when SignalType is not 0 and BooleanValue is
				// unchanged; the other value setters raise nothing, so bound views miss their
				// boolean changes.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue"));
				
			}
		}
		private string m_unit;
		public string Unit
		{
			get
			{
				return m_unit;
			}
			set
			{
				m_unit = value;
			}
		}
		private string m_value2;
		public string Value2
		{
			get
			{
				return m_value2;
			}
			set
			{
				m_value2 = value;
				if (SignalType == 0)
				{
					BooleanValueTwo = m_value2 == "0" ? false : true;
				}
			}
		}

		private string m_value4;
		public string Value4
		{
			get
			{
				return m_value4;
			}
			set
			{
				m_value4 = value;
				if (SignalType == 0)
				{
					BooleanValueFour = m_value4 == "0" ? false : true;
				}
			}
		}
		private string m_value5;
		public string Value5
		{
			get
			{
				return m_value5;
			}
			set
			{
				m_value5 = value;
				if (SignalType == 0)
				{
					BooleanValueFive = m_value5 == "0" ? false : true;
				}
			}
		}

		private string m_value6;
		public string Value6
		{
			get
			{
				return m_value6;
			}
			set
			{
				m_value6 = value;
				if (SignalType == 0)
				{
					BooleanValueSix = m_value6 == "0" ? false : true;
				}
			}
		}

		private string m_value3;
		public string Value3
		{
			get
			{
				return m_value3;
			}
			set
			{
				m_value3 = value;
				if (SignalType == 0)
				{
					BooleanValueThree = m_value3 == "0" ? false : true;
				}
			}
		}

		/// <summary>
		/// Write-only: Unit2 and Unit3 can be assigned but not read back through a property.
		/// </summary>
		private string m_unit2;
		public string Unit2
		{
			set
			{
				m_unit2 = value;
			}
		}
		private string m_unit3;
		public string Unit3
		{
			set
			{
				m_unit3 = value;
			}
		}

		public string PointName2 { get; set; }
		public string PointNameThree { get; set; }

		public string ElectricName
		{
			get
			{
				// Takes three characters from index 5, so "ABCDE123X" gives "123"; a name under
				// eight characters throws ArgumentOutOfRangeException and a null name throws
				// NullReferenceException.
				return PointName.Substring(5, 3);
			}
		}
		public string ElectricName2
		{
			get
			{
				return PointName2.Substring(5, 3);
			}
		}
		public string ElectricName3
		{
			get
			{
				return PointNameThree.Substring(5, 3);
			}
		}
		#endregion
		public event PropertyChangedEventHandler PropertyChanged;
	}


	public class Movie
	{
		public string Title { get; set; }
		public string Synopsis { get; set; }
		public string Thumbnail { get; set; }
		public string Url { get; set; }
		public bool IsFeatured { get; set; }
	}


}
