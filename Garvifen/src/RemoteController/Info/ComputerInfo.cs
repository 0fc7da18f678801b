/*
 * Reads hardware sensor values through OpenHardwareMonitor and converts them to the application's
 * HardwareData objects. ComputerInfo opens one Computer with several hardware kinds enabled. Each
 * read of CurrentData first sends UpdateVisitor through it to refresh every hardware item and its
 * sub-hardware, then copies the readings.
 */
using System.Collections.Generic;
using System.Linq;
using OpenHardwareMonitor.Hardware;
using Garvifen.Common.BusinessObjects.HardwareInfo;
using IComputer = OpenHardwareMonitor.Hardware.IComputer;
using IHardware = OpenHardwareMonitor.Hardware.IHardware;
using ISensor = OpenHardwareMonitor.Hardware.ISensor;
using HardwareType = Garvifen.Common.BusinessObjects.HardwareInfo.HardwareType;
using SensorType = Garvifen.Common.BusinessObjects.HardwareInfo.SensorType;

namespace RemoteController.Info
{
	public class ComputerInfo
	{
		internal Computer Computer;
		internal readonly UpdateVisitor Updater = new UpdateVisitor();

		public ComputerInfo()
		{
			Computer = new Computer();
			Computer.Open();
			Computer.CPUEnabled  = true;
			Computer.GPUEnabled = true;
			Computer.MainboardEnabled = true;
			Computer.RAMEnabled = true;
			Computer.FanControllerEnabled = true;
			Computer.HDDEnabled = true;
		}

		public HardwareData[] CurrentData
		{
			get
			{
				Computer.Accept(Updater);
				var hardwares = Computer.Hardware;
				var result = new List<HardwareData>();
				foreach (var hardware in hardwares)
				{	
					// Only top-level items with at least one sensor are reported, and only their
					// sensors that have a value; an item whose sensors all lack values gives an
					// empty array. Both enum casts rely on matching numeric values.
					if(hardware.Sensors.Any())
						result.Add(new HardwareData 
						{
							HardwareType = (HardwareType)hardware.HardwareType,
							Name = hardware.Name,
							Sensors = hardware.Sensors.Where(o => o.Value != null).Select(o => new SensorData
																			{
																				Name = o.Name,
																				Max = o.Max,
																				Min = o.Min,
																				SensorType = (SensorType)o.SensorType,
																				Value = o.Value
																			}
																		).ToArray()
						});
				}
				return result.ToArray();
			}
		}
	}

	public class UpdateVisitor : IVisitor
	{
		public void VisitComputer(IComputer computer)
		{
			computer.Traverse(this);
		}

		public void VisitHardware(IHardware hardware)
		{
			// Refreshes readings before recursing, so nested items are updated too.
			hardware.Update();
			foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
		}

		public void VisitSensor(ISensor sensor) { }

		public void VisitParameter(IParameter parameter) { }
	}
}
