/*
 * Holds a research group's name, description and selection flag for binding. Name and IsSelected
 * raise PropertyChanged on every set, even when the value is unchanged, while Description raises
 * nothing.
 */
namespace Evvanor.VR.WebServicesClient
{
	using Common.Infrastructure;
	using Common.Utility;
	using Server;
	using Common;
	using System.ComponentModel;

	public class ResearchGroup : ObservableObject
	{
		private bool _isSelected;

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				RaisePropertyChanged("Name");
			}
		}

		public string Description { get; set; }

		public ResearchGroup(string Name, string Description)
		{
			this.Name = Name;
			this.Description = Description;
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}
	}
}
