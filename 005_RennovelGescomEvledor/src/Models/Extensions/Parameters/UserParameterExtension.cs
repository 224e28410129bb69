/*
 * Keeps one user's display settings (whether preview is on, the splitter position and the view
 * state). It raises PropertyChanged for a setting only when its value changes and copies the
 * settings through Clone.
 */
using DevExpress.Mvvm.DataAnnotations;
using RenneBex;
using Rennovel.Framework.API.Extensions.Interfaces.Parameters;
using System;
using System.ComponentModel;

namespace Rennovel.Gescom.Evledor.Models.Extensions.Parameters
{
    public class UserParameterExtension : IUserParameterExtension, INotifyPropertyChanged, ICloneable
    {
        private bool _previewActivated;
        /// <summary>
        /// Stored as a float, though the default from Evledor is the integer 400, which converts
        /// implicitly.
        /// </summary>
        private float _splitterPosition;
        private ViewState _viewState;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool PreviewActivated
        {
            get => _previewActivated; set
            {
                if (_previewActivated == value)
                {
                    return;
                }
                _previewActivated = value;
                NotifyPropertyChanged();
            }
        }
        public float SplitterPosition
        {
            get => _splitterPosition; set
            {
                // Exact float comparison: changing 400 to 400.5 raises an event, while writing 400
                // again does not.
                if (_splitterPosition == value)
                {
                    return;
                }
                _splitterPosition = value;
                NotifyPropertyChanged();
            }
        }
        public ViewState ViewState
        {
            get => _viewState; set
            {
                // An unchanged view state returns early, so saving Docked over Docked notifies no
                // one.
                if (_viewState == value)
                {
                    return;
                }
                _viewState = value;
                NotifyPropertyChanged();

            }
        }

        public object Clone()
        {
            // Copies each of the three settings into a new instance that has no subscribers.
            return new UserParameterExtension()
            {
                ViewState = ViewState,
                PreviewActivated = PreviewActivated,
                SplitterPosition = SplitterPosition
            };
        }

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
