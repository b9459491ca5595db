/*
 * Adds 26 on/off cells to the base class's set of positions, so that there are 35 cells: every
 * name P plus a first digit from 0 to 4 and a second digit from 0 to 6. Each setter in this class
 * stores its value and raises change notifications for the cell and for IsAnyPositionChecked.
 * Initialize and Serialize are mirror images that read and write one child element per cell.
 * IsParamEqual, AssignParamValues and Clone visit the same 35 cells. GetPresetOptions chooses
 * ready-made cell patterns from the parent's control mode, and otherwise from the hardware type
 * that the parent's own parent requires.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
	/// <summary>
	/// P00–P02, P10–P12 and P20–P22 are not declared here, so they come from ParamActivePositions;
	/// this class declares the other 26 cells.
	/// </summary>
	public class ParamActivePositionsExtended : ParamActivePositions
	{
		#region private properties
		/// <summary>
		/// Backing fields for the cells with first digit 0, 1 or 2 and second digit 3 to 6; each is
		/// written only through its property, so that every change raises notifications.
		/// </summary>
		private bool _p03;
		private bool _p04;
		private bool _p05;
		private bool _p06;

		private bool _p13;
		private bool _p14;
		private bool _p15;
		private bool _p16;

		private bool _p23;
		private bool _p24;
		private bool _p25;
		private bool _p26;

		/// <summary>
		/// These two groups cover every second digit, 0 to 6, for first digits 3 and 4.
		/// </summary>
		private bool _p30;
		private bool _p31;
		private bool _p32;
		private bool _p33;
		private bool _p34;
		private bool _p35;
		private bool _p36;

		private bool _p40;
		private bool _p41;
		private bool _p42;
		private bool _p43;
		private bool _p44;
		private bool _p45;
		private bool _p46;
		#endregion

		#region public properties
		public override string NameId
		{
			get { return "activePositions"; }
		}

		public override string DescriptionId
		{
			get { return "activePositionsDesc"; }
		}

		/// <summary>
		/// The caller must pass a ParamActivePositionsExtended, because the result of the cast is
		/// used without a check. Equality holds only when all 35 cells match, and the Parent
		/// reference is not compared.
		/// </summary>
		public override bool IsParamEqual(IParam param)
		{
			ParamActivePositionsExtended p = param as ParamActivePositionsExtended;
			if (p.P00 == P00 && p.P01 == P01 && p.P02 == P02 && p.P03 == P03 && p.P04 == P04 && p.P05 == P05 && p.P06 == P06 &&
				p.P10 == P10 && p.P11 == P11 && p.P12 == P12 && p.P13 == P13 && p.P14 == P14 && p.P15 == P15 && p.P16 == P16 &&
				p.P20 == P20 && p.P21 == P21 && p.P22 == P22 && p.P23 == P23 && p.P24 == P24 && p.P25 == P25 && p.P26 == P26 &&
				p.P30 == P30 && p.P31 == P31 && p.P32 == P32 && p.P33 == P33 && p.P34 == P34 && p.P35 == P35 && p.P36 == P36 &&
				p.P40 == P40 && p.P41 == P41 && p.P42 == P42 && p.P43 == P43 && p.P44 == P44 && p.P45 == P45 && p.P46 == P46)
			{ return true; }

			return false;
		}

		/// <summary>
		/// Copies all 35 cells from the argument, which must be a ParamActivePositionsExtended.
		/// Each assignment goes through a property setter, so listeners receive one notification
		/// per cell, and the cells declared here also raise IsAnyPositionChecked.
		/// </summary>
		public override void AssignParamValues(IParam param)
		{
			ParamActivePositionsExtended p = param as ParamActivePositionsExtended;
			P00 = p.P00;
			P01 = p.P01;
			P02 = p.P02;
			P03 = p.P03;
			P04 = p.P04;
			P05 = p.P05;
			P06 = p.P06;

			P10 = p.P10;
			P11 = p.P11;
			P12 = p.P12;
			P13 = p.P13;
			P14 = p.P14;
			P15 = p.P15;
			P16 = p.P16;

			P20 = p.P20;
			P21 = p.P21;
			P22 = p.P22;
			P23 = p.P23;
			P24 = p.P24;
			P25 = p.P25;
			P26 = p.P26;

			P30 = p.P30;
			P31 = p.P31;
			P32 = p.P32;
			P33 = p.P33;
			P34 = p.P34;
			P35 = p.P35;
			P36 = p.P36;

			P40 = p.P40;
			P41 = p.P41;
			P42 = p.P42;
			P43 = p.P43;
			P44 = p.P44;
			P45 = p.P45;
			P46 = p.P46;
		}

		/// <summary>
		/// Produces a new instance with the same 35 cell values. The new instance shares this
		/// instance's Parent reference rather than a copy of the parent.
		/// </summary>
		public override IParam Clone()
		{
			ParamActivePositionsExtended param = new ParamActivePositionsExtended() { Parent = this.Parent };
			param.P00 = P00;
			param.P01 = P01;
			param.P02 = P02;
			param.P03 = P03;
			param.P04 = P04;
			param.P05 = P05;
			param.P06 = P06;

			param.P10 = P10;
			param.P11 = P11;
			param.P12 = P12;
			param.P13 = P13;
			param.P14 = P14;
			param.P15 = P15;
			param.P16 = P16;

			param.P20 = P20;
			param.P21 = P21;
			param.P22 = P22;
			param.P23 = P23;
			param.P24 = P24;
			param.P25 = P25;
			param.P26 = P26;

			param.P30 = P30;
			param.P31 = P31;
			param.P32 = P32;
			param.P33 = P33;
			param.P34 = P34;
			param.P35 = P35;
			param.P36 = P36;

			param.P40 = P40;
			param.P41 = P41;
			param.P42 = P42;
			param.P43 = P43;
			param.P44 = P44;
			param.P45 = P45;
			param.P46 = P46;

			return param;
		}

		/// <summary>
		/// Returns true if at least one of the 35 cells is set. When all of them are false, it
		/// defers to the base class's rule instead of returning false directly.
		/// </summary>
		public override bool IsAnyPositionChecked
		{
			get
			{
				// The list has the same 35 cells in the same order as Serialize, seven for each
				// first digit.
				List<bool> locationsValues = new List<bool> {
					P00, P01, P02, P03, P04, P05, P06,
					P10, P11, P12, P13, P14, P15, P16,
					P20, P21, P22, P23, P24, P25, P26,
					P30, P31, P32, P33, P34, P35, P36,
					P40, P41, P42, P43, P44, P45, P46
				};

				// For example, if only P46 is true, the filter yields one element and the property
				// returns true without consulting the base class.
				if (locationsValues.Where(x => x).Any())
				{
					return true;
				}

				return base.IsAnyPositionChecked;
			}
		}

		/// <summary>
		/// Reports a type that differs from the base class's, so code that switches on ParamTypes
		/// can tell the extended grid apart.
		/// </summary>
		public override ParamTypes Type
		{
			get
			{
				return ParamTypes.ActivePositionsExtended;
			}
		}

		/// <summary>
		/// Every cell property below follows this pattern: store the value, then raise a
		/// notification for the cell and for IsAnyPositionChecked, because that computed property
		/// depends on every cell.
		/// </summary>
		public bool P03
		{
			get { return _p03; }
			set
			{
				_p03 = value;
				RaisePropertyChanged("P03");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P04
		{
			get { return _p04; }
			set
			{
				_p04 = value;
				RaisePropertyChanged("P04");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P05
		{
			get { return _p05; }
			set
			{
				_p05 = value;
				RaisePropertyChanged("P05");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P06
		{
			get { return _p06; }
			set
			{
				_p06 = value;
				RaisePropertyChanged("P06");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P13
		{
			get { return _p13; }
			set
			{
				_p13 = value;
				RaisePropertyChanged("P13");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P14
		{
			get { return _p14; }
			set
			{
				_p14 = value;
				RaisePropertyChanged("P14");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P15
		{
			get { return _p15; }
			set
			{
				_p15 = value;
				RaisePropertyChanged("P15");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P16
		{
			get { return _p16; }
			set
			{
				_p16 = value;
				RaisePropertyChanged("P16");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P23
		{
			get { return _p23; }
			set
			{
				_p23 = value;
				RaisePropertyChanged("P23");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P24
		{
			get { return _p24; }
			set
			{
				_p24 = value;
				RaisePropertyChanged("P24");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P25
		{
			get { return _p25; }
			set
			{
				_p25 = value;
				RaisePropertyChanged("P25");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P26
		{
			get { return _p26; }
			set
			{
				_p26 = value;
				RaisePropertyChanged("P26");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P30
		{
			get { return _p30; }
			set
			{
				_p30 = value;
				RaisePropertyChanged("P30");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P31
		{
			get { return _p31; }
			set
			{
				_p31 = value;
				RaisePropertyChanged("P31");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P32
		{
			get { return _p32; }
			set
			{
				_p32 = value;
				RaisePropertyChanged("P32");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P33
		{
			get { return _p33; }
			set
			{
				_p33 = value;
				RaisePropertyChanged("P33");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P34
		{
			get { return _p34; }
			set
			{
				_p34 = value;
				RaisePropertyChanged("P34");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P35
		{
			get { return _p35; }
			set
			{
				_p35 = value;
				RaisePropertyChanged("P35");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P36
		{
			get { return _p36; }
			set
			{
				_p36 = value;
				RaisePropertyChanged("P36");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P40
		{
			get { return _p40; }
			set
			{
				_p40 = value;
				RaisePropertyChanged("P40");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P41
		{
			get { return _p41; }
			set
			{
				_p41 = value;
				RaisePropertyChanged("P41");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P42
		{
			get { return _p42; }
			set
			{
				_p42 = value;
				RaisePropertyChanged("P42");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P43
		{
			get { return _p43; }
			set
			{
				_p43 = value;
				RaisePropertyChanged("P43");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}
		public bool P44
		{
			get { return _p44; }
			set
			{
				_p44 = value;
				RaisePropertyChanged("P44");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P45
		{
			get { return _p45; }
			set
			{
				_p45 = value;
				RaisePropertyChanged("P45");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		public bool P46
		{
			get { return _p46; }
			set
			{
				_p46 = value;
				RaisePropertyChanged("P46");
				RaisePropertyChanged("IsAnyPositionChecked");
			}
		}

		/// <summary>
		/// Reads one child element per cell by name from xElement. A missing element leaves that
		/// cell false. The explicit (Boolean) conversion of XElement accepts XML boolean text, and
		/// any other text throws a FormatException.
		/// </summary>
		public override void Initialize(XElement xElement)
		{
			P00 = Convert.ToBoolean(false);
			// Each cell uses the same pattern. Element() returns null when the child is absent,
			// which selects false; otherwise the element's text is converted. Each assignment
			// raises change notifications through the setter.
			P00 = Convert.ToBoolean(xElement.Element("P00") != null ? (Boolean)xElement.Element("P00") : false);
			P01 = Convert.ToBoolean(xElement.Element("P01") != null ? (Boolean)xElement.Element("P01") : false);
			P02 = Convert.ToBoolean(xElement.Element("P02") != null ? (Boolean)xElement.Element("P02") : false);
			P03 = Convert.ToBoolean(xElement.Element("P03") != null ? (Boolean)xElement.Element("P03") : false);
			P04 = Convert.ToBoolean(xElement.Element("P04") != null ? (Boolean)xElement.Element("P04") : false);
			P05 = Convert.ToBoolean(xElement.Element("P05") != null ? (Boolean)xElement.Element("P05") : false);
			P06 = Convert.ToBoolean(xElement.Element("P06") != null ? (Boolean)xElement.Element("P06") : false);

			P10 = Convert.ToBoolean(xElement.Element("P10") != null ? (Boolean)xElement.Element("P10") : false);
			P11 = Convert.ToBoolean(xElement.Element("P11") != null ? (Boolean)xElement.Element("P11") : false);
			P12 = Convert.ToBoolean(xElement.Element("P12") != null ? (Boolean)xElement.Element("P12") : false);
			P13 = Convert.ToBoolean(xElement.Element("P13") != null ? (Boolean)xElement.Element("P13") : false);
			P14 = Convert.ToBoolean(xElement.Element("P14") != null ? (Boolean)xElement.Element("P14") : false);
			P15 = Convert.ToBoolean(xElement.Element("P15") != null ? (Boolean)xElement.Element("P15") : false);
			P16 = Convert.ToBoolean(xElement.Element("P16") != null ? (Boolean)xElement.Element("P16") : false);

			P20 = Convert.ToBoolean(xElement.Element("P20") != null ? (Boolean)xElement.Element("P20") : false);
			P21 = Convert.ToBoolean(xElement.Element("P21") != null ? (Boolean)xElement.Element("P21") : false);
			P22 = Convert.ToBoolean(xElement.Element("P22") != null ? (Boolean)xElement.Element("P22") : false);
			P23 = Convert.ToBoolean(xElement.Element("P23") != null ? (Boolean)xElement.Element("P23") : false);
			P24 = Convert.ToBoolean(xElement.Element("P24") != null ? (Boolean)xElement.Element("P24") : false);
			P25 = Convert.ToBoolean(xElement.Element("P25") != null ? (Boolean)xElement.Element("P25") : false);
			P26 = Convert.ToBoolean(xElement.Element("P26") != null ? (Boolean)xElement.Element("P26") : false);

			P30 = Convert.ToBoolean(xElement.Element("P30") != null ? (Boolean)xElement.Element("P30") : false);
			P31 = Convert.ToBoolean(xElement.Element("P31") != null ? (Boolean)xElement.Element("P31") : false);
			P32 = Convert.ToBoolean(xElement.Element("P32") != null ? (Boolean)xElement.Element("P32") : false);
			P33 = Convert.ToBoolean(xElement.Element("P33") != null ? (Boolean)xElement.Element("P33") : false);
			P34 = Convert.ToBoolean(xElement.Element("P34") != null ? (Boolean)xElement.Element("P34") : false);
			P35 = Convert.ToBoolean(xElement.Element("P35") != null ? (Boolean)xElement.Element("P35") : false);
			P36 = Convert.ToBoolean(xElement.Element("P36") != null ? (Boolean)xElement.Element("P36") : false);

			P40 = Convert.ToBoolean(xElement.Element("P40") != null ? (Boolean)xElement.Element("P40") : false);
			P41 = Convert.ToBoolean(xElement.Element("P41") != null ? (Boolean)xElement.Element("P41") : false);
			P42 = Convert.ToBoolean(xElement.Element("P42") != null ? (Boolean)xElement.Element("P42") : false);
			P43 = Convert.ToBoolean(xElement.Element("P43") != null ? (Boolean)xElement.Element("P43") : false);
			P44 = Convert.ToBoolean(xElement.Element("P44") != null ? (Boolean)xElement.Element("P44") : false);
			P45 = Convert.ToBoolean(xElement.Element("P45") != null ? (Boolean)xElement.Element("P45") : false);
			P46 = Convert.ToBoolean(xElement.Element("P46") != null ? (Boolean)xElement.Element("P46") : false);
		}

		/// <summary>
		/// Writes the element that Initialize reads: a root named by SerializationParamName, with
		/// one child per cell holding "true" or "false". Initialize looks children up by these
		/// names, so renaming a child here without changing it there makes that cell load as false.
		/// </summary>
		public override XElement Serialize()
		{
			return new XElement(SerializationParamName,
						new XElement("P00", P00),
						new XElement("P01", P01),
						new XElement("P02", P02),
						new XElement("P03", P03),
						new XElement("P04", P04),
						new XElement("P05", P05),
						new XElement("P06", P06),

						new XElement("P10", P10),
						new XElement("P11", P11),
						new XElement("P12", P12),
						new XElement("P13", P13),
						new XElement("P14", P14),
						new XElement("P15", P15),
						new XElement("P16", P16),

						new XElement("P20", P20),
						new XElement("P21", P21),
						new XElement("P22", P22),
						new XElement("P23", P23),
						new XElement("P24", P24),
						new XElement("P25", P25),
						new XElement("P26", P26),

						new XElement("P30", P30),
						new XElement("P31", P31),
						new XElement("P32", P32),
						new XElement("P33", P33),
						new XElement("P34", P34),
						new XElement("P35", P35),
						new XElement("P36", P36),

						new XElement("P40", P40),
						new XElement("P41", P41),
						new XElement("P42", P42),
						new XElement("P43", P43),
						new XElement("P44", P44),
						new XElement("P45", P45),
						new XElement("P46", P46)
					);
		}

		/// <summary>
		/// Returns a fresh list of preset patterns on every call. The control mode is checked
		/// first, and the hardware type matters only when no mode case matches. None of the presets
		/// is given a Parent.
		/// </summary>
		public override List<IParam> GetPresetOptions()
		{
			// If there is no Parent, the mode is 0, which no case matches, so the hardware branch
			// decides.
			int controlModeId = Parent != null ? Parent.ControlModeId : 0;
			// Both Parent and Parent.Parent must be non-null to read DeviceRequired. Otherwise the
			// hardware is Unknown, which falls through to the full six-preset list.
			HardwareType currentHardware = Parent != null && Parent.Parent != null ? Parent.Parent.DeviceRequired.Id : HardwareType.Unknown;

			switch (controlModeId)
			{
				// Mode 29 offers only patterns with first digit 0, 1 or 2. They are: first digits
				// 0 and 1 in full (14 cells), first digits 0 to 2 in full (21 cells), and first
				// digits 0 and 1 without second digit 3 (12 cells).
				case 29:
					return new List<IParam>
					{
						new ParamActivePositionsExtended
						{
							// Object initializers go through the property setters, so each preset
							// raises notifications while it is built. Cells that are not listed
							// keep their default value of false.
							P00 = true,
							P01 = true,
							P02 = true,
							P03 = true,
							P04 = true,
							P05 = true,
							P06 = true,
							P10 = true,
							P11 = true,
							P12 = true,
							P13 = true,
							P14 = true,
							P15 = true,
							P16 = true
						},
						new ParamActivePositionsExtended
						{
							P00 = true,
							P01 = true,
							P02 = true,
							P03 = true,
							P04 = true,
							P05 = true,
							P06 = true,
							P10 = true,
							P11 = true,
							P12 = true,
							P13 = true,
							P14 = true,
							P15 = true,
							P16 = true,
							P20 = true,
							P21 = true,
							P22 = true,
							P23 = true,
							P24 = true,
							P25 = true,
							P26 = true
						},
						new ParamActivePositionsExtended
						{
							P00 = true,
							P01 = true,
							P02 = true,
							P04 = true,
							P05 = true,
							P06 = true,
							P10 = true,
							P11 = true,
							P12 = true,
							P14 = true,
							P15 = true,
							P16 = true
						}
					};

				// Modes 30 to 32 share four patterns that are centred on first digits 3 and 4.
				// They are: second digits 1 to 5 for first digits 3 and 4 (10 cells), first digits
				// 3 and 4 in full (14), the same without second digit 3 (12), and first digits 2
				// to 4 without second digit 3 (18).
				case 30:
				case 31:
				case 32:
					return new List<IParam>
					{
						new ParamActivePositionsExtended
						{
							// In this first pattern, second digits 0 and 6 are left unset for both
							// first digits.
							P31 = true,
							P32 = true,
							P33 = true,
							P34 = true,
							P35 = true,
							P41 = true,
							P42 = true,
							P43 = true,
							P44 = true,
							P45 = true
						},
						new ParamActivePositionsExtended
						{
							P30 = true,
							P31 = true,
							P32 = true,
							P33 = true,
							P34 = true,
							P35 = true,
							P36 = true,
							P40 = true,
							P41 = true,
							P42 = true,
							P43 = true,
							P44 = true,
							P45 = true,
							P46 = true
						},
						new ParamActivePositionsExtended
						{
							P30 = true,
							P31 = true,
							P32 = true,
							P34 = true,
							P35 = true,
							P36 = true,
							P40 = true,
							P41 = true,
							P42 = true,
							P44 = true,
							P45 = true,
							P46 = true
						},
						new ParamActivePositionsExtended
						{
							P20 = true,
							P21 = true,
							P22 = true,
							P24 = true,
							P25 = true,
							P26 = true,
							P30 = true,
							P31 = true,
							P32 = true,
							P34 = true,
							P35 = true,
							P36 = true,
							P40 = true,
							P41 = true,
							P42 = true,
							P44 = true,
							P45 = true,
							P46 = true
						}
					};

				default:
					// Hardware is only consulted here, after no mode case has matched.
					switch (currentHardware)
					{
						// These three hardware types get nested patterns that use second digits 1,
						// 2, 4 and 5. The first pattern covers first digits 0 and 1 (8 cells), the
						// second adds first digit 2 (12 cells), and the third adds first digit 3
						// (16 cells).
						case HardwareType.IStander:
						case HardwareType.ActiveLife:
						case HardwareType.ActiveLifeCamera:
							return new List<IParam> {
								new ParamActivePositionsExtended { P01 = true, P02 = true, P04 = true, P05 = true, P11 = true, P12 = true, P14 = true, P15 = true },
								new ParamActivePositionsExtended { P01 = true, P02 = true, P04 = true, P05 = true, P11 = true, P12 = true, P14 = true, P15 = true, P21 = true, P22 = true, P24 = true, P25 = true },
								new ParamActivePositionsExtended { P01 = true, P02 = true, P04 = true, P05 = true, P11 = true, P12 = true, P14 = true, P15 = true, P21 = true, P22 = true, P24 = true, P25 = true, P31 = true, P32 = true, P34 = true, P35 = true }
							};

						// The default label is placed with KinectOne and Unknown, so any hardware
						// value not listed above receives these six patterns.
						default:
						case HardwareType.KinectOne:
						case HardwareType.Unknown:
							return new List<IParam>
							{
								new ParamActivePositionsExtended
								{
									// The first preset sets all 35 cells. The rest are: first
									// digit 0 together with second digits 0 and 6 (15 cells);
									// first digits 0 and 1 without second digit 3 (12); second
									// digits 0 and 6 only (10); second digits 1 and 5 only (10);
									// and first digits 1 to 3 with second digits 1 to 5 (15).
									P00 = true,
									P10 = true,
									P20 = true,
									P30 = true,
									P40 = true,
									P01 = true,
									P11 = true,
									P21 = true,
									P31 = true,
									P41 = true,
									P02 = true,
									P12 = true,
									P22 = true,
									P32 = true,
									P42 = true,
									P03 = true,
									P13 = true,
									P23 = true,
									P33 = true,
									P43 = true,
									P04 = true,
									P14 = true,
									P24 = true,
									P34 = true,
									P44 = true,
									P05 = true,
									P06 = true,
									P15 = true,
									P16 = true,
									P25 = true,
									P26 = true,
									P35 = true,
									P36 = true,
									P45 = true,
									P46 = true
								},
								new ParamActivePositionsExtended
								{
									P00 = true,
									P01 = true,
									P02 = true,
									P03 = true,
									P04 = true,
									P05 = true,
									P06 = true,
									P10 = true,
									P20 = true,
									P30 = true,
									P40 = true,
									P16 = true,
									P26 = true,
									P36 = true,
									P46 = true
								},

								new ParamActivePositionsExtended
								{
									P00 = true,
									P01 = true,
									P02 = true,
									P04 = true,
									P05 = true,
									P06 = true,
									P10 = true,
									P11 = true,
									P12 = true,
									P14 = true,
									P15 = true,
									P16 = true
								},
								new ParamActivePositionsExtended
								{
									P00 = true,
									P10 = true,
									P20 = true,
									P30 = true,
									P40 = true,
									P06 = true,
									P16 = true,
									P26 = true,
									P36 = true,
									P46 = true
								},
								new ParamActivePositionsExtended
								{
									P01 = true,
									P11 = true,
									P21 = true,
									P31 = true,
									P41 = true,
									P05 = true,
									P15 = true,
									P25 = true,
									P35 = true,
									P45 = true
								},
								new ParamActivePositionsExtended
								{
									P11 = true,
									P12 = true,
									P13 = true,
									P14 = true,
									P15 = true,
									P21 = true,
									P22 = true,
									P23 = true,
									P24 = true,
									P25 = true,
									P31 = true,
									P32 = true,
									P33 = true,
									P34 = true,
									P35 = true
								}
							};
					};
			}
		}
		#endregion
	}
}
