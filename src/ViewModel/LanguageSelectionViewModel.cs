using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NIDV.View;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.Extensions;
using TigerApp.Utility.WinRegistry;
using NIDV.Infrastructure.Globals;

namespace NIDV.ViewModel
{
    /// <summary>
    /// Lists the available languages and applies, saves and reports the one the user picks.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LanguageSelectionViewModel : TigerApp.ShellService.MVVM.ViewModelBase
    {
        #region Params
        private OptimizedObservableCollection<CultureBean> _cultureCollection;
        /// <summary>
        /// Collection to hold all available language with culture code
        /// </summary>
        public OptimizedObservableCollection<CultureBean> CultureCollection
        {
            get { return _cultureCollection; }
            set
            {
                _cultureCollection = value;
                OnPropertyChanged(() => CultureCollection);
            }
        }

        /// <summary>
        /// Close command action.
        /// </summary>
        public CommandHandler<object, object> CloseCommand { get; private set; }

        /// <summary>
        /// Command action for selecting the language.
        /// </summary>
        public CommandHandler<object, object> CheckedLanguageCommand { get; private set; }

        /// <summary>
        /// Event to close the form.
        /// </summary>
        public event EventHandler OnClosed;

        /// <summary>
        /// Event raised when the language is changed.
        /// </summary>
        public event EventHandler<LanguageChangedEventArgs> OnLanguageChanged;

        #region Constructor

        /// <summary>
        /// Constructor to initialize the values.
        /// </summary>
        /// <param name="view">View associated with the view model.</param>
        [ImportingConstructor]
        public LanguageSelectionViewModel(ILanguageSelectionView view)
        {
            View = view;
            View.ViewModel = this;
            CloseCommand = new CommandHandler<object, object>(Onclose);
            CheckedLanguageCommand = new CommandHandler<object, object>(CheckedLanguageCommandAction);
            _cultureCollection = new OptimizedObservableCollection<CultureBean>();
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Sets the current selected culture
        /// </summary>
        /// <param name="cultureCode"></param>
        private void SetCulture(string cultureCode)
        {
            foreach (CultureBean culture in CultureCollection)
            {
                culture.IsChecked = false;
            }
            // Ordinal match, so "en-US" and "en-us" differ. First throws when no entry matches the
            // code.
            CultureCollection.First(culture => culture.CultureCode.Equals(cultureCode)).IsChecked = true;
        }

        /// <summary>
        /// Executes the Close command.
        /// </summary>
        /// <param name="obj">Ignored</param>
        private void Onclose(object obj)
        {
            if (OnClosed != null)
            {
                OnClosed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Action to handle selection change of language
        /// </summary>
        /// <param name="e">string representing the Culture code</param>
        private void CheckedLanguageCommandAction(object e)
        {
            try
            {
                var eventCommandArg = e as EventToCommandArgs;
                if (eventCommandArg != null)
                {
                    // A non-string parameter throws InvalidCastException, which the catch below
                    // logs.
                    var commandParam = (string)eventCommandArg.CommandParameter;
                    // Applied, then saved, then marked in the list. If SetCulture throws, the
                    // language is already applied and saved, but OnLanguageChanged is not raised
                    // and the form stays open.
                    LocaleManager.SetCurrentLanguage(commandParam);
                    RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.LOCALE_KEY_NAME, commandParam);

                    //Reflect the changes in the collection
                    SetCulture(commandParam);
                    
                    //Set the new value                    
                    if (OnLanguageChanged != null) { OnLanguageChanged(this, new LanguageChangedEventArgs() { CurrentCulture = CultureCollection.First(culture => culture.CultureCode.Equals(commandParam)) }); }
                    //Now come out of the screen
                    if (OnClosed != null) { OnClosed(this, new EventArgs()); }
                }
            }
            catch (Exception exp)
            {
                // Errors are only logged, and the form stays open.
                TigerApp.Logging.Log.Error("There was an error when changing culture.", exp, "CheckedLanguageCommandAction");                
            }
        }

        #region Assign Culture List for UI
        /// <summary>
        /// Updates the culture collection on UI load.
        /// </summary>
        async public override void OnLoad()
        {
            try
            {
                Action action = () =>
                {
                    var collection = new OptimizedObservableCollection<CultureBean>();
                    collection.AddRange(LocaleManager.DefaultCultureCollection);
                    foreach (CultureBean cb in collection)
                    {
                        cb.IsChecked = false;
                    }

                    // The whole collection is replaced in one assignment, so the view gets a
                    // single change notification.
                    this.CultureCollection = collection;

                    // Exact match on the current UI culture name. If nothing matches, no language
                    // is checked.
                    var culture = this.CultureCollection.FirstOrDefault(c => c.CultureCode.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name));
                    if (culture != null)
                    {
                        culture.IsChecked = true;
                    }
                };

                //Trigger the action on the View's Thread to avoid Exceptions caused by binding
                await ViewDispatcher.BeginInvoke(action);
            }
            catch (Exception exp)
            {
                TigerApp.Logging.Log.Error("There was an error when loading the language list.", exp, "OnLoad");
            }
        }
        #endregion

        /// <summary>
        /// Executes the dispose process of the view model on closing. 
        /// </summary>
        public override void OnClosing()
        {
            Dispose();
        }
        #endregion

    }

    /// <summary>
    /// CurrentCulture is the collection entry whose code matched the chosen language.
    /// </summary>
    public class LanguageChangedEventArgs : EventArgs
    {
        public CultureBean CurrentCulture { get; set; }
    }
}
