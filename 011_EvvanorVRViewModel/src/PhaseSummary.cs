/*
 * Holds the converted per-type statistics of one multitest phase under a display name, for the
 * summary print-out. The factory builds it from a phase model's SeriesSummary list.
 */
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel
{
    public class PhaseSummary
    {
        List<SeriesSummary> _series;
        string _phaseName;

        IDialogService _dialogService;

        public string PhaseName
        {
            get {

                // Falls back to the untranslated name when the translated text begins with
                // "tooAdd".
                if (_dialogService.GetText(_phaseName).StartsWith("tooAdd") == false)
                {
                    return _dialogService.GetText(_phaseName);
                }

                return _phaseName;
            }
        }

        public List<SeriesSummary> Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Builds a new list on each read, keeping only the series whose ShowSummary is set.
        /// </summary>
        public List<SeriesSummary> FiltredSeries
        {
            get { return _series.Where(x => x.ShowSummary).ToList(); }
        }

        public PhaseSummary(List<SeriesSummary> seriesSummary, string phaseName, IDialogService dialogService)
        {
            _phaseName = phaseName;
            _series = seriesSummary;

            _dialogService = dialogService;
        }
    }
}
