/*
 * Holds a movement mode as a free-form string, stored as the XML element's text and compared with
 * ordinal, case-sensitive string equality. GetPresetOptions offers four fixed modes, and nothing
 * here checks that a loaded value is one of them.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamMovementMode : BaseParam
  {
    private string _movementMode;

    public override string NameId
    {
      get
      {
        // Always the type name, so every instance shares one NameId whatever its mode.
        return Type.ToString();
      }
    }

    public override bool IsParamEqual(IParam param)
    {
      if ((param as ParamMovementMode).MovementMode == MovementMode)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamMovementMode paramMovementMode = param as ParamMovementMode;
      MovementMode = paramMovementMode.MovementMode;
    }

    public override IParam Clone()
    {
      return new ParamMovementMode()
      {
        Parent = Parent,
        MovementMode = MovementMode
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.MovementMode;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height2;
      }
    }

    public string MovementMode
    {
      get
      {
        return _movementMode;
      }
      set
      {
        // No validation: null or any other string is stored and announced.
        _movementMode = value;
        RaisePropertyChanged("MovementMode");
      }
    }

    public override void Initialize(XElement xElement)
    {
      // The text is taken verbatim, so a loaded "Left" would not be equal to the "left" preset in
      // IsParamEqual.
      MovementMode = xElement.Value;
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, MovementMode);
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamMovementMode()
        {
          // The presets are left without a Parent.
          MovementMode = "left"
        },
        new ParamMovementMode()
        {
          MovementMode = "right"
        },
        new ParamMovementMode()
        {
          MovementMode = "mirror"
        },
        new ParamMovementMode()
        {
          MovementMode = "random"
        }
      };
    }
  }
}
