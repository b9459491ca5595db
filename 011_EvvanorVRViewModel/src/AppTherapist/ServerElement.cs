/*
 * Wraps a server type as a selectable list item whose IsSelected raises change notification. Its
 * NameId, which is also what ToString returns, is "serverInfo" followed by the enum member name,
 * so a member X gives "serverInfoX".
 */
using Evvanor.Common.Server;
using GalaSoft.MvvmLight;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ServerElement : ObservableObject
    {
        private ServerTypes _type;
        private bool _isSelected;
        public ServerElement(ServerTypes type)
        {
            _type = type;
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public string NameId => $"serverInfo{Type.ToString()}";

        public ServerTypes Type => _type;
        public override string ToString()
        {
            return NameId;
        }
    }
}
