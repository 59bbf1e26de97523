using System;
using System.Runtime.CompilerServices;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using IntelEMA;

namespace TransferManager.Script.ViewModels
{
    /// <summary>
    /// Holds the state for one script exchange: the target computer's data, the typed command and
    /// the returned result.
    /// </summary>
    public class ScriptViewModel : BindableBase
    {
        public ScriptData ScriptData
        {
            get => _ScriptData; set => SetProperty(ref _ScriptData, value);
        }

        public string ScriptCommand
        {
            get => _ScriptCommand; set { 
                SetProperty(ref _ScriptCommand, value);
                // Writes the command into the ScriptData object from the last SetScriptData event,
                // so the next send carries the text currently typed.
                if (ScriptData != null)
                    ScriptData.scriptCommand = value;
            }
        }

        public ScriptReturnedData ScriptResult
        {
            get => _ScriptResult; private set => SetProperty(ref _ScriptResult, value);
        }

        public string ErrorMessage
        {
            get => _ErrorMessage; private set => SetProperty(ref _ErrorMessage, value);
        }

        public bool ShowErrorMessage
        {
            get => _ShowErrorMessage; private set => SetProperty(ref _ShowErrorMessage, value);
        }

        [Obsolete("For design purposes only")]
        public ScriptViewModel()
        {
        }

        public ScriptViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _container = container;

            // A later SetScriptData event swaps the whole object; the command typed is carried over
            // to it.
            _eventAggregator.GetEvent<SetScriptData>().Subscribe(OnSetComputer);
            _eventAggregator.GetEvent<ReceivedScriptResult>().Subscribe(OnReceivedScriptResult);
            ShowErrorMessage = false;

            OnSend = new DelegateCommand(OnSendCommand, CanOnSendCommand);
            OnClose = new DelegateCommand(OnCloseCommand);
        }

        private void OnReceivedScriptResult(ScriptData scriptData)
        {
            // Only the result part of the incoming data is taken; the current ScriptData object is
            // left as it is.
            ScriptResult = scriptData.scriptResult;
        }

        private void OnSetComputer(ScriptData scriptData)
        {
            ScriptData = scriptData; 
            scriptData.scriptCommand = ScriptCommand;
        } 

        public DelegateCommand OnSend { get; private set; }
        private bool CanOnSendCommand()
        {
            return true;
        }
        private void OnSendCommand()
        {
            // Publishes the whole ScriptData, with target and command together, for another part
            // of the program to send; there is none before a computer is set.
            if (ScriptData != null)
                _eventAggregator.GetEvent<SendScriptCommand>().Publish(ScriptData);
        }

        public DelegateCommand OnClose { get; private set; }
        private void OnCloseCommand()
        {
            // Publishing false asks whoever listens for ShowScriptScreen to hide this screen.
            _eventAggregator.GetEvent<ShowScriptScreen>().Publish(false);
        }

        readonly IEventAggregator _eventAggregator;
        readonly IUnityContainer _container;
        ScriptData _ScriptData;
        private string _ScriptCommand;
        private ScriptReturnedData _ScriptResult;
        private string _ErrorMessage;
        private bool _ShowErrorMessage;
    }
}
