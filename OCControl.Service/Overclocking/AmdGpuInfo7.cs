namespace OCControl.Services.Overclocking
{
	using System;
	using System.Globalization;
	using System.Linq;
	using AMDDisplayLibrary;
	using OCControl.Services;

	internal sealed class AmdGpuInfo7 : GpuInfo
	{
		#region Private
		private readonly Library _lib;
		private readonly AdapterInfo _adapter;
		private readonly ((int Min, int Max) Rpm, (int Min, int Max) Percent) _fanSpeed;
		#endregion Private

		public AmdGpuInfo7(Library lib, AdapterInfo adapter)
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
			if (lib.OverdriveN_CapabilitiesX2_Get(adapter.adapterIndex, out ADLODNCapabilitiesX2 overdrive) == ADLResults.ADL_OK)
			{
				FrequencyStep = (decimal)overdrive.engineClockRange.step / 100.0m;
				VoltageStep = (decimal)overdrive.vddcRange.step / 1000.0m;
				if ((overdrive.flag & ODNFlags.ODNCAPABILITIES_SUPPORTS_FAN_RPM_READ) == ODNFlags.ODNCAPABILITIES_SUPPORTS_FAN_RPM_READ ||
					(overdrive.flag & ODNFlags.ODNCAPABILITIES_SUPPORTS_FAN_SPEED_READ) == ODNFlags.ODNCAPABILITIES_SUPPORTS_FAN_SPEED_READ)
				{
					_fanSpeed.Rpm.Min = overdrive.fanSpeed.min;
					_fanSpeed.Rpm.Max = overdrive.fanSpeed.max;
					if (_fanSpeed.Rpm.Max > 0)
					{
						_fanSpeed.Percent.Min = _fanSpeed.Rpm.Min * 100 / _fanSpeed.Rpm.Max;
						_fanSpeed.Percent.Max = 100;
					}
				}
			}
		}

		public override decimal MaxFrequency
		{
			get
			{
				if (_lib.OverdriveN_SystemClocksX2_Get(
					_adapter.adapterIndex,
					ADLODNControlType.ADL_ODNCONTROL_TYPE_CURRENT,
					out ADLODNPerformanceLevelsX2 state) != ADLResults.ADL_OK)
				{
					return 0.0m;
				}
				return state.levels.Max(p => p.clock) / 100.0m;
			}
		}

		public override decimal Frequency
		{
			get
			{
				if (_lib.OverdriveN_PerformanceStatus_Get(
					_adapter.adapterIndex,
					out ADLODNPerformanceStatus status) != ADLResults.ADL_OK)
				{
					return 0.0m;
				}
				return status.coreClock / 100.0m;
			}
		}

		public override decimal Voltage
		{
			get
			{
				if (_lib.OverdriveN_PerformanceStatus_Get(
					_adapter.adapterIndex,
					out ADLODNPerformanceStatus status) != ADLResults.ADL_OK)
				{
					return 0.0m;
				}
				return status.vddc / 1000.0m;
			}
		}

		public override int Temperature
		{
			get
			{
				if (_lib.OverdriveN_Temperature_Get(
					_adapter.adapterIndex,
					1,
					out int temperature) != ADLResults.ADL_OK)
				{
					return 0;
				}
				return temperature / 1000;
			}
		}

		public override int Utilization
		{
			get
			{
				if (_lib.OverdriveN_PerformanceStatus_Get(
					_adapter.adapterIndex,
					out ADLODNPerformanceStatus status) != ADLResults.ADL_OK)
				{
					return 0;
				}
				return status.gpuActivityPercent;
			}
		}

		public override int Power
		{
			get
			{
				if (_lib.Overdrive6_CurrentPower_Get(
					_adapter.adapterIndex,
					0,
					out int power) != ADLResults.ADL_OK)
				{
					return 0;
				}
				return power >> 8;
			}
		}

		public override decimal MemoryFrequency
		{
			get
			{
				if (_lib.OverdriveN_PerformanceStatus_Get(
					_adapter.adapterIndex,
					out ADLODNPerformanceStatus status) != ADLResults.ADL_OK)
				{
					return 0.0m;
				}
				return status.memoryClock / 100.0m;
			}
		}

		public override int FanSpeedPercent
		{
			get
			{
				if (_fanSpeed.Rpm.Max <= 0)
				{
					return 0;
				}
				if (_lib.OverdriveN_FanControl_Get(_adapter.adapterIndex, out ADLODNFanControl status) != ADLResults.ADL_OK)
				{
					return 0;
				}
				return status.currentFanSpeed * 100 / _fanSpeed.Rpm.Max;
			}
		}

		public override int FanSpeedRpm
		{
			get
			{
				if (_lib.OverdriveN_FanControl_Get(_adapter.adapterIndex, out ADLODNFanControl status) != ADLResults.ADL_OK)
				{
					return 0;
				}
				return status.currentFanSpeed;
			}
		}

		public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
		{
			(rpmMin, rpmMax) = _fanSpeed.Rpm;
			(percentMin, percentMax) = _fanSpeed.Percent;
		}
	}
}
