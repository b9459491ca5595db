/*
 * Holds one optional integer setting of a task, identified by a name id, and moves it between XML,
 * the UI and lists of choices. Initialize reads the number and the "type" attribute from an
 * element, and Serialize writes them back with IsShared and Personal flags, so an element written
 * by one instance can be read by another. Value changes raise notifications for both Value and
 * HasValue. The name id drives Id, Unit and the hard-coded preset lists from GetPresetOptions, and
 * IsShared walks two Parent levels up to compare Id with the parameters of a configured task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.Server;
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
	/// <summary>
	/// Type and TileSize are the same for every instance; all other behaviour varies with the name
	/// id and the value.
	/// </summary>
	public class ParamNumber : BaseParam
	{
		/// <summary>
		/// Null means no number has been set; Initialize stores null for an element with empty
		/// text.
		/// </summary>
		private int? _value;
		/// <summary>
		/// Raw name id, where null or empty means NameId falls back to the type name. Serialize and
		/// GetPresetOptions read this field rather than NameId, so they never write out or copy
		/// that fallback.
		/// </summary>
		private string _nameId;

		public override string Id
		{
			get
			{
				// Concatenates the enum name and NameId, e.g. "Number" + "bikeLoad" gives
				// "NumberbikeLoad"; with no name id set the result is "NumberNumber". IsShared
				// compares parameters by this string.
				return Type + NameId;
			}
		}

		public override bool IsParamEqual(IParam param)
		{
			var paramNumber = param as ParamNumber;
			// Equal only when both the number and the name id match; two unset values count as
			// equal because null == null on int? is true.
			return paramNumber.Value ==Value && paramNumber.NameId == NameId;

		}

		public override void AssignParamValues(IParam param)
		{
			// Values are copied through the Value property, so its notifications fire. The stored
			// name id is the other side's NameId, which may be its type-name fallback rather than
			// its raw field.
			var paramNumber = param as ParamNumber;
			Value = paramNumber.Value;
			_nameId = paramNumber.NameId;
		}

		public override IParam Clone()
		{
			// Uses NameId, not the field, so a clone of a parameter without a name id stores the
			// type name explicitly. That clone then serializes a type attribute that the original
			// would omit.
			return new ParamNumber { Parent = Parent, Value = Value, _nameId = NameId };
		}

		public override ParamTypes Type { get { return ParamTypes.Number; } }

		public override ParamTileSize TileSize { get { return ParamTileSize.Width2Height1; } }

		public int? Value
		{
			get { return _value; }
			set
			{
				// Both notifications are raised on every assignment, even when the number does not
				// change, because HasValue is derived from Value.
				_value = value;
				RaisePropertyChanged("Value");
				RaisePropertyChanged("HasValue");
			}
		}

		public bool HasValue { get { return Value.HasValue; } }

		public string Unit
		{
			get
			{
				// Only two name ids have a unit. For xCogniMinWeight the unit depends on the
				// number: 500 gives "g" and 3 gives "kg". An unset value makes the lifted
				// comparison false, so it also gives "kg".
				switch (NameId)
				{
					case "bikeLoad":
						return "W";
					case "xCogniMinWeight":
						if (Value>= 100)
							return "g";
						return "kg";

					default:
						return String.Empty;
				}
			}
		}

		public override string NameId
		{
			get
			{
				// An empty string is treated like null, so the fallback is the enum name, e.g.
				// "Number".
				if (!String.IsNullOrEmpty(_nameId)) return _nameId;
				return Type.ToString();
			}
		}
		
		public override bool IsShared
		{
			get
			{
				// Needs both Parent levels; if either is missing the parameter is not shared.
				if (Parent == null) return false;
				if (Parent.Parent == null) return false;
				// The config task id comes from the grandparent's required device, and 0 is
				// treated as no configured task.
				var taskId = Parent.Parent.DeviceRequired.GetConfigTaskId();
				if (taskId == 0) return false;
				// A new task object is built on every read, and Serialize reads this property each
				// time it runs.
				TherapeuticTask task = new TherapeuticTask(Parent.Parent, taskId);
				// Shared when any parameter of that task has the same Id, i.e. the same type and
				// NameId; the number itself is not compared.
				return task.Parameters.Any(e => e.Id == Id);
			}
		}

		public override void Initialize(XElement xElement)
		{
			// Empty text means unset. This matches Serialize, which writes an unset value as an
			// element with no content.
			if (String.IsNullOrEmpty(xElement.Value))
				Value = null;
			else
				Value = Convert.ToInt16(xElement.Value);
			// Casting a missing attribute to string gives null, which leaves NameId on its
			// type-name fallback.
			_nameId = (string)xElement.Attribute("type");
		}

		public override XElement Serialize()
		{
			// XElement skips null content and null attributes. An unset number therefore becomes
			// an empty element, and the type attribute appears only when a name id was read or
			// assigned.
			var x = new XElement(SerializationParamName, Value,
				string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", _nameId));
			// Written only when true; Initialize does not read this attribute back.
			if (IsShared) x.Add(new XAttribute("IsShared", true));
			// The two arm length ids are also flagged Personal; other name ids get no such
			// attribute.
			switch (NameId)
			{
				case "vectisArmLength":
				case "jupiterArmLength":
					x.SetAttributeValue("Personal", true);
					break;
			}
			return x;
		}

		/// <summary>
		/// Returns new ParamNumber instances, one per selectable number, in the order they are
		/// added. None of them has a Parent.
		/// </summary>
		public override List<IParam> GetPresetOptions()
		{
			var res = new List<IParam>();

			// Uses the parent's own Id here, unlike IsShared, which uses the device's config task
			// id; with no parent the id is 0.
			var taskId = Parent == null ? 0 : Parent.Id;

			// Options are chosen by NameId, and any id not listed falls through to the default
			// list.
			switch (NameId)
			{
				case "sourceLineElevation":
				case "targetLineElevation":
					res.Add(new ParamNumber {Value = 0});
					res.Add(new ParamNumber {Value = 20});
					res.Add(new ParamNumber {Value = 40});
					res.Add(new ParamNumber {Value = 60});
					res.Add(new ParamNumber {Value = 80});
					res.Add(new ParamNumber {Value = 100});
					break;

				case "objectSizeWidth":
				case "objectSizeDepth":
					res.Add(new ParamNumber {Value = 20});
					res.Add(new ParamNumber {Value = 30});
					res.Add(new ParamNumber {Value = 40});
					res.Add(new ParamNumber {Value = 50});
					res.Add(new ParamNumber {Value = 60});
					res.Add(new ParamNumber {Value = 70});
					res.Add(new ParamNumber {Value = 80});
					res.Add(new ParamNumber {Value = 90});
					res.Add(new ParamNumber {Value = 100});
					break;

				case "bikeLoad":
					res.Add(new ParamNumber { Value = 60 });
					res.Add(new ParamNumber { Value = 80 });
					res.Add(new ParamNumber { Value = 100 });
					res.Add(new ParamNumber { Value = 120 });
					res.Add(new ParamNumber { Value = 140 });
					res.Add(new ParamNumber { Value = 160 });
					break;
				
				case "objectSizeHeight":
					res.Add(new ParamNumber { Value = 70 });
					res.Add(new ParamNumber { Value = 80 });
					res.Add(new ParamNumber { Value = 90 });
					res.Add(new ParamNumber { Value = 100 });
					break;

				case "minitaskDifficulty":
					// A parent id of 176 limits the difficulty options to 1 to 3; any other
					// parent, or none, gets 1 to 5.
					if (taskId == 176)
					{
						res.Add(new ParamNumber { Value = 1 });
						res.Add(new ParamNumber { Value = 2 });
						res.Add(new ParamNumber { Value = 3 });
						break;
					}
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					break;

				case "interval":
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					break;

				case "rotation":
					res.Add(new ParamNumber { Value = 0 });
					res.Add(new ParamNumber { Value = 30 });
					res.Add(new ParamNumber { Value = 60 });
					res.Add(new ParamNumber { Value = 90 });
					res.Add(new ParamNumber { Value = 120 });
					res.Add(new ParamNumber { Value = 150 });
					res.Add(new ParamNumber { Value = 180 });
					break;

				case "vectisArmLength":
					// The leading null option lets the setting be chosen as unset. The jupiter and
					// ventri arm length lists and the ventri seat height list also start with
					// null.
					res.Add(new ParamNumber { Value = null });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 7 });
					res.Add(new ParamNumber { Value = 8 });
					res.Add(new ParamNumber { Value = 9 });
					res.Add(new ParamNumber { Value = 10 });
					res.Add(new ParamNumber { Value = 11 });
					res.Add(new ParamNumber { Value = 12 });
					res.Add(new ParamNumber { Value = 13 });
					res.Add(new ParamNumber { Value = 14 });
					res.Add(new ParamNumber { Value = 15 });
					res.Add(new ParamNumber { Value = 16 });
					res.Add(new ParamNumber { Value = 17 });
					res.Add(new ParamNumber { Value = 18 });
					res.Add(new ParamNumber { Value = 19 });
					res.Add(new ParamNumber { Value = 20 });
					res.Add(new ParamNumber { Value = 21 });
					res.Add(new ParamNumber { Value = 22 });
					res.Add(new ParamNumber { Value = 23 });
					res.Add(new ParamNumber { Value = 24 });
					res.Add(new ParamNumber { Value = 25 });
					res.Add(new ParamNumber { Value = 26 });
					res.Add(new ParamNumber { Value = 27 });
					res.Add(new ParamNumber { Value = 28 });
					res.Add(new ParamNumber { Value = 29 });
					res.Add(new ParamNumber { Value = 30 });
					res.Add(new ParamNumber { Value = 31 });
					res.Add(new ParamNumber { Value = 32 });
					res.Add(new ParamNumber { Value = 33 });
					res.Add(new ParamNumber { Value = 34 });
					res.Add(new ParamNumber { Value = 35 });
					res.Add(new ParamNumber { Value = 36 });
					res.Add(new ParamNumber { Value = 37 });
					res.Add(new ParamNumber { Value = 38 });
					break;

				case "Force":
					res.Add(new ParamNumber { Value = 500 });
					res.Add(new ParamNumber { Value = 1000 });
					res.Add(new ParamNumber { Value = 1500 });
					res.Add(new ParamNumber { Value = 2000 });
					res.Add(new ParamNumber { Value = 2500 });
					res.Add(new ParamNumber { Value = 3000 });
					res.Add(new ParamNumber { Value = 3500 });
					res.Add(new ParamNumber { Value = 4000 });
					res.Add(new ParamNumber { Value = 4500 });
					res.Add(new ParamNumber { Value = 5000 });
					break;

				case "blackRubber":
					res.Add(new ParamNumber { Value = 0 });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					break;

				case "numberOfEnemies":
				case "whiteRubber":
				case "repetitions":
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					break;

				case "jupiterArmLength":
					res.Add(new ParamNumber { Value = null });
					// Unlike the other arm length lists, this one includes 0 after the null
					// option.
					res.Add(new ParamNumber { Value = 0 });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 7 });
					res.Add(new ParamNumber { Value = 8 });
					res.Add(new ParamNumber { Value = 9 });
					break;

				case "ventriArmLength":
					res.Add(new ParamNumber { Value = null });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 6 });
					break;

				case "ventriSeatHeight":
					res.Add(new ParamNumber { Value = null });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					break;

				case "stackHeight":
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 7 });
					res.Add(new ParamNumber { Value = 8 });
					res.Add(new ParamNumber { Value = 9 });
					res.Add(new ParamNumber { Value = 10 });
					break;

				case "numberOfStairs":
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 10 });
					res.Add(new ParamNumber { Value = 15 });
					res.Add(new ParamNumber { Value = 20 });
					res.Add(new ParamNumber { Value = 25 });
					break;

				case "pauseLength":
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 9 });
					res.Add(new ParamNumber { Value = 12 });
					res.Add(new ParamNumber { Value = 15 });
					break;

				case "coinsGroupSize":
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 5 });
					break;

				case "bombFormat":
					res.Add(new ParamNumber {Value = 1});
					res.Add(new ParamNumber {Value = 2});
					break;

				case "numberOfPairs":
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 8 });
					break;

				case "numberOfPosesToRemember":
					res.Add(new ParamNumber {Value = 1});
					res.Add(new ParamNumber {Value = 2});
					res.Add(new ParamNumber {Value = 3});
					res.Add(new ParamNumber {Value = 4});
					res.Add(new ParamNumber {Value = 5});
					break;
				
				case "numberOfGates":
					res.Add(new ParamNumber {Value = 2});
					res.Add(new ParamNumber {Value = 4});
					break;

				case "mazeSize":
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 8 });
					res.Add(new ParamNumber { Value = 10 });
					break;

				case "requiredProperRepetitions":
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 10 });
					res.Add(new ParamNumber { Value = 15 });
					break;

				case "songIndex":
					res.Add(new ParamNumber { Value = 0 });
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					break;

				case "numberOfImps":
					res.Add(new ParamNumber { Value = 1 });
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 3 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 5 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 7 });
					res.Add(new ParamNumber { Value = 8 }); 
					break;

				case "numberOfTargestForGoal":
					res.Add(new ParamNumber { Value = 10 });
					res.Add(new ParamNumber { Value = 15 });
					res.Add(new ParamNumber { Value = 20 });
					res.Add(new ParamNumber { Value = 25 });
					break;
				
				case "sizeOfFigure":
					res.Add(new ParamNumber {Value = 4});
					res.Add(new ParamNumber {Value = 5});
					res.Add(new ParamNumber {Value = 6});
					break;
          
				case "xCogniMinWeight":
				  // 500 comes first and is the only option at or above 100, so once the name id is
				  // copied it is the only one for which Unit shows "g".
				  res.Add(new ParamNumber {Value = 500});
				  res.Add(new ParamNumber {Value = 1});
				  res.Add(new ParamNumber {Value = 2});
				  res.Add(new ParamNumber {Value = 3});
				  res.Add(new ParamNumber {Value = 4});
				  res.Add(new ParamNumber {Value = 5});
				  break;
				case "numberOfPieces":
					res.Add(new ParamNumber {Value = 4});
					res.Add(new ParamNumber {Value = 9});
					res.Add(new ParamNumber {Value = 16});
					res.Add(new ParamNumber {Value = 25});
					res.Add(new ParamNumber {Value = 36});
					break;
				case "resistance":
					res.Add(new ParamNumber {Value = 1});
					res.Add(new ParamNumber {Value = 2});
					res.Add(new ParamNumber {Value = 3});
					res.Add(new ParamNumber {Value = 4});
					res.Add(new ParamNumber {Value = 5});
					res.Add(new ParamNumber {Value = 6});
					res.Add(new ParamNumber {Value = 7});
					res.Add(new ParamNumber {Value = 8});
					res.Add(new ParamNumber {Value = 9});
					res.Add(new ParamNumber {Value = 10});
					break;
				 
				case "numberOfRepetitionsInTest":
					res.Add(new ParamNumber {Value = 5});
					res.Add(new ParamNumber {Value = 10});
					res.Add(new ParamNumber {Value = 15});
					break;
					

				// Any name id not matched above, including the type-name fallback, gets 2, 4, 6, 8
				// and 10.
				default:
					res.Add(new ParamNumber { Value = 2 });
					res.Add(new ParamNumber { Value = 4 });
					res.Add(new ParamNumber { Value = 6 });
					res.Add(new ParamNumber { Value = 8 });
					res.Add(new ParamNumber { Value = 10 });
					break;
			}

			// Presets are built without a name id. Copying the raw field gives each option the
			// same NameId and Id as this parameter, so comparing an option with this parameter
			// through IsParamEqual depends only on the number. If the field is empty, the options
			// fall back to the type name just as this parameter does.
			foreach (var item in res)
			{
				((ParamNumber) item)._nameId = _nameId;
			}

			// The caller receives a new list on each call, so changing it or its items does not
			// affect later calls.
			return res;
		}
	}
}
