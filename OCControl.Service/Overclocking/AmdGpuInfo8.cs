namespace OCControl.Services.Overclocking
{
	using System;
	using System.Linq;
	using System.Globalization;
	using AMDDisplayLibrary;
	using OCControl.Services;

	internal sealed class AmdGpuInfo8 : GpuInfo
	{
		#region Private
		private readonly Library _lib;
		private readonly AdapterInfo _adapter;
		private ADLPMLogDataOutput _pmLogData;
		private int _pmLogTickCount = Environment.TickCount;
		private readonly ((int Min, int Max) Rpm, (int Min, int Max) Percent) _fanSpeed;
		#endregion Private

		public AmdGpuInfo8(Library lib, AdapterInfo adapter)
		{
			_lib = lib;
			_adapter = adapter;
			int vendorId = 0, deviceId = 0, subSysId = 0;
			try
			{
				var ids = adapter.deviceId.Split('&');
				vendorId = int.Parse(ids.FirstOrDefault(s => s.StartsWith("PCI_VEN_"))?.Substring("PCI_VEN_".Length), NumberStyles.HexNumber);
				deviceId = int.Parse(ids.FirstOrDefault(s => s.StartsWith("DEV_"))?.Substring("DEV_".Length), NumberStyles.HexNumber);
				subSysId = int.Parse(ids.FirstOrDefault(s => s.StartsWith("SUBSYS_"))?.Substring("SUBSYS_".Length), NumberStyles.HexNumber);
			}
			catch { }
			Name = adapter.adapterName;
			Manufacturer = "AMD";
			DeviceId = string.Format("{0:X4} {1:X4} - {2:X4} {3:X4}",
				vendorId & 0xffff, deviceId & 0xffff,
				subSysId & 0xffff, subSysId >> 16 & 0xffff);
			BusNumber = adapter.busNumber;
			PowerUnit = "W";
			if (lib.Overdrive8_Init_Setting_Get(
				adapter.adapterIndex,
				out ADLOD8InitSetting overdrive) != ADLResults.ADL_OK)
			{
				return;
			}
			if ((overdrive.overdrive8Capabilities & ADLOD8EncodedParameterSupportFlags.OD8_FAN_SPEED) ==
				ADLOD8EncodedParameterSupportFlags.OD8_FAN_SPEED)
			{
				_fanSpeed.Rpm.Min = overdrive.od8SettingTable.FirstOrDefault(s => s.id == ADLOD8SettingId.OD8_FAN_MIN_SPEED).minValue;
				_fanSpeed.Rpm.Max = overdrive.od8SettingTable.FirstOrDefault(s => s.id == ADLOD8SettingId.OD8_FAN_MIN_SPEED).maxValue;
				if (_fanSpeed.Rpm.Max > 0)
				{
					_fanSpeed.Percent.Min = _fanSpeed.Rpm.Min * 100 / _fanSpeed.Rpm.Max;
					_fanSpeed.Percent.Max = 100;
				}
			}
		}

		/// <summary>
		/// Helper method to keep data for a short time.
		/// </summary>
		private int GetPmLogData(ADLSensorType sensor)
		{
			int tickCount = Environment.TickCount;
			if (_pmLogData.sensors == null ||
				(tickCount - _pmLogTickCount > 10))
			{
				if (_lib.New_QueryPMLogData_Get(_adapter.adapterIndex, out ADLPMLogDataOutput data) == ADLResults.ADL_OK)
				{
					_pmLogData = data;
				}
				_pmLogTickCount = tickCount;
			}
			var sensors = _pmLogData.sensors;
			return (sensors == null ?
				0 : sensors.FirstOrDefault(s => s.type == sensor && s.supported).value);
		}

		public override decimal MaxFrequency
		{
			get
			{
				if (_lib.Overdrive8_Current_Setting_Get(
					_adapter.adapterIndex,
					out ADLOD8CurrentSetting status) != ADLResults.ADL_OK)
				{
					return 0.0m;
				}
				return status.od8SettingTable.FirstOrDefault(s => s.id == ADLOD8SettingId.OD8_GFXCLK_FMAX).currentValue;
			}
		}

		public override decimal Frequency
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_CLK_GFXCLK);
			}
		}

		public override decimal Voltage
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_GFX_VOLTAGE) / 1000.0m;
			}
		}

		public override int Temperature
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_TEMPERATURE_EDGE);
			}
		}

		public override int Utilization
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_INFO_ACTIVITY_GFX);
			}
		}

		public override int Power
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_ASIC_POWER);
			}
		}

		public override decimal MemoryFrequency
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_CLK_MEMCLK);
			}
		}

		public override int FanSpeedPercent
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_FAN_PERCENTAGE);
			}
		}

		public override int FanSpeedRpm
		{
			get
			{
				return GetPmLogData(ADLSensorType.PMLOG_FAN_RPM);
			}
		}

		public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
		{
			(rpmMin, rpmMax) = _fanSpeed.Rpm;
			(percentMin, percentMax) = _fanSpeed.Percent;
		}
	}
}
