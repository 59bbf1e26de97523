using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Prism.Events;
using Prism.Mvvm;
using Unity;
using Unity.Resolution;

namespace Elretra.Tools.Popups.PopupEvents
{
    /// <summary>
    /// Show the popup view of this type, made by the container with these overrides.
    /// </summary>
    public class ResolveInfo
    {
        public ResolveInfo(Type viewType, params ResolverOverride[] overrides)
        {
            ViewType = viewType;
            Overrides = overrides;
        }

        public Type ViewType { get; }

        public ResolverOverride[] Overrides { get; }
    }

    public class ShowPopup : PubSubEvent<ResolveInfo>
    {
    }
}

namespace Elretra.Tools.Popups
{
    using PopupEvents;

    /// <summary>
    /// A popup as its container shows it: its content view, whether it is open, and how.
    /// </summary>
    public class PopupData : BindableBase
    {
        private bool _isOpen;
        private object _content;
        private PopupAnimation _animation;
        private bool _isBlackout;
        private bool _useOverlay;

        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public object Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public PopupAnimation Animation
        {
            get => _animation;
            set => SetProperty(ref _animation, value);
        }

        /// <summary>
        /// The window behind is darkened while the popup is open.
        /// </summary>
        public bool IsBlackout
        {
            get => _isBlackout;
            set => SetProperty(ref _isBlackout, value);
        }

        /// <summary>
        /// The window behind takes no input while the popup is open.
        /// </summary>
        public bool UseOverlay
        {
            get => _useOverlay;
            set => SetProperty(ref _useOverlay, value);
        }
    }

    /// <summary>
    /// A view that is shown as a popup.
    /// </summary>
    public interface IHasPopupData
    {
        PopupData PopupData { get; }
    }

    public abstract class PopupViewModelBase : BindableBase
    {
        public PopupData PopupData { get; } = new PopupData();
    }

    /// <summary>
    /// The view model of a window that shows the popups asked for with ShowPopup, each until it
    /// closes.
    /// </summary>
    public abstract class PopupContainerViewModelBase : BindableBase
    {
        protected readonly IUnityContainer container;
        protected readonly IEventAggregator eventAggregator;

        protected PopupContainerViewModelBase()
        {
        }

        protected PopupContainerViewModelBase(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            eventAggregator.GetEvent<ShowPopup>().Subscribe(OnShowPopup, ThreadOption.UIThread);
        }

        public ObservableCollection<PopupData> Popups { get; } = new ObservableCollection<PopupData>();

        private void OnShowPopup(ResolveInfo info)
        {
            if (!(container.Resolve(info.ViewType, null, info.Overrides) is IHasPopupData view))
                return;
            var popup = view.PopupData;
            PropertyChangedEventHandler closed = null;
            closed = (s, e) =>
            {
                if (e.PropertyName == nameof(PopupData.IsOpen) && !popup.IsOpen)
                {
                    popup.PropertyChanged -= closed;
                    Popups.Remove(popup);
                }
            };
            popup.PropertyChanged += closed;
            Popups.Add(popup);
        }
    }
}
