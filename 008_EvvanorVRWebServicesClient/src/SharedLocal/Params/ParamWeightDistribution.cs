/*
 * Holds a named pair of leg loads, plus a signed view that negates the left load and passes the
 * right load through. Each load setter announces both its load and its signed value, so bindings
 * to either update together. The XML holds only the two loads as child elements; the name is
 * neither read nor written there, so it keeps whatever value it had.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamWeightDistribution : BaseParam
  {
    private string _nameId;
    private float _leftLegLoad;
    private float _rightLegLoad;

    public override string Id
    {
      get
      {
        return Type.ToString() + NameId;
      }
    }

    public override bool IsParamEqual(IParam param)
    {
      ParamWeightDistribution weightDistribution = param as ParamWeightDistribution;
      // Uses exact float comparison on both loads, plus the effective names.
      if (weightDistribution.RightLegLoad == RightLegLoad && weightDistribution.LeftLegLoad == LeftLegLoad && weightDistribution.NameId == NameId)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamWeightDistribution weightDistribution = param as ParamWeightDistribution;
      RightLegLoad = weightDistribution.RightLegLoad;
      LeftLegLoad = weightDistribution.LeftLegLoad;
      // Copies the effective NameId, so an unnamed source leaves an explicit name equal to the
      // type name.
      _nameId = weightDistribution.NameId;
    }

    public override IParam Clone()
    {
      return new ParamWeightDistribution()
      {
        Parent = Parent,
        _nameId = NameId,
        RightLegLoad = RightLegLoad,
        LeftLegLoad = LeftLegLoad
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.WeightDistribution;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width4Height2;
      }
    }

    public override string NameId
    {
      get
      {
        if (!string.IsNullOrEmpty(_nameId))
          return _nameId;
        return Type.ToString();
      }
    }

    public float LeftLegLoad
    {
      get
      {
        return _leftLegLoad;
      }
      set
      {
        _leftLegLoad = value;
        RaisePropertyChanged("LeftLegLoad");
        RaisePropertyChanged("LeftLegValue");
      }
    }

    public float RightLegLoad
    {
      get
      {
        return _rightLegLoad;
      }
      set
      {
        _rightLegLoad = value;
        RaisePropertyChanged("RightLegLoad");
        RaisePropertyChanged("RightLegValue");
      }
    }

    public float LeftLegValue
    {
      get
      {
        // A load of 50 reads as -50. Writing -30 here stores a load of 30 through the LeftLegLoad
        // setter, which raises both notices.
        return LeftLegLoad * -1f;
      }
      set
      {
        LeftLegLoad = value * -1f;
      }
    }

    public float RightLegValue
    {
      get
      {
        // An alias of RightLegLoad with no sign change.
        return RightLegLoad;
      }
      set
      {
        RightLegLoad = value;
      }
    }

    public override void Initialize(XElement xElement)
    {
      // The explicit float conversion parses the element text by XML number rules, independent of
      // culture. It throws ArgumentNullException if the element is missing and FormatException on
      // bad text. Right is read before left, matching the order Serialize writes them.
      RightLegLoad = (float) xElement.Element("RightLegLoad");
      LeftLegLoad = (float) xElement.Element("LeftLegLoad");
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, new object[2]
      {
        new XElement("RightLegLoad", RightLegLoad),
        new XElement("LeftLegLoad", LeftLegLoad)
      });
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamWeightDistribution()
        {
          // Two presets with equal loads on both legs. They carry no name, so their NameId is the
          // type name.
          RightLegLoad = 50f,
          LeftLegLoad = 50f
        },
        new ParamWeightDistribution()
        {
          RightLegLoad = 100f,
          LeftLegLoad = 100f
        }
      };
    }
  }
}
