/*
 * Backs the first-run language selection. On load it fills CultureCollection from the locale
 * manager's default cultures on the view's dispatcher and checks the entry matching the thread's
 * current UI culture. When a language is picked, the command applies it, saves its code to the
 * registry and moves the check mark to that entry. It then raises OnLanguageChanged followed by
 * OnClosed. Failures in either path are logged and swallowed.
 */
using NIDV.Infrastructure.Globals;
using NIDV.View;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Threading;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.Logging;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.Extensions;
using TigerApp.Utility.WinRegistry;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WizardLanSelViewModel : ViewModelBase
    {
        #region :: Variables ::      
        private OptimizedObservableCollection<CultureBean> _cultureCollection;
        #endregion

        #region :: Properties ::

        /// <summary>
        /// Gets or sets Culture collection value.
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
        /// Gets as CheckedLanguageCommand value.
        /// </summary>
        public CommandHandler<Object, Object> CheckedLanguageCommand { get; private set; }
        #endregion

        #region :: Delegates/Events ::
        public event EventHandler OnClosed;

        public event EventHandler<LanguageChangedEventArgs> OnLanguageChanged;
        #endregion

        #region :: Constructors ::

        /// <summary>
        /// Intializes a new instance of the <see cref="WizardLanSelViewModel"/>
        /// </summary>
        [ImportingConstructor]
        public WizardLanSelViewModel(IWizardLanSelView view)
        {
            this.View = view;
            this.View.ViewModel = this;
            CheckedLanguageCommand = new CommandHandler<object, object>(CheckedLanguageCommandAction);
            // Starts with an empty collection, so bindings and SetCulture never see null before
            // FillCultures replaces it.
            _cultureCollection = new OptimizedObservableCollection<CultureBean>();
        }

        #endregion

        #region :: Methods ::

        /// <summary>
        /// Clears every check first, so at most one culture stays checked; if no code matches
        /// exactly, First throws after all checks are already cleared.
        /// </summary>
        private void SetCulture(string cultureCode)
        {
            foreach (CultureBean culture in CultureCollection)
            {
                culture.IsChecked = false;
            }
            CultureCollection.First(culture => culture.CultureCode.Equals(cultureCode)).IsChecked = true;
        }

        /// <summary>
        /// Parameters that are not EventToCommandArgs are ignored silently. The language is applied
        /// and saved before the collection is searched. An unknown code makes SetCulture throw,
        /// which still leaves the new language active and stored but raises neither event; the
        /// exception is only logged.
        /// </summary>
        private void CheckedLanguageCommandAction(object e)
        {
            try
            {
                var arg = e as EventToCommandArgs;
                if (arg != null)
                {
                    var cultureCode = (string)arg.CommandParameter;
                    LocaleManager.SetCurrentLanguage(cultureCode);

                    RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.LOCALE_KEY_NAME, cultureCode);
                    SetCulture(cultureCode);
                    // OnLanguageChanged carries the checked CultureBean and is raised before
                    // OnClosed, so listeners receive the new culture before the close notice.
                    if (OnLanguageChanged != null)
                    {
                        OnLanguageChanged(this, new LanguageChangedEventArgs { CurrentCulture = CultureCollection.First(culture => culture.CultureCode.Equals(cultureCode)) });
                    }
                    if (OnClosed != null)
                    {
                        OnClosed(this, new EventArgs());
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when changing culture.", ex, "CheckedLanguageCommandAction");
            }
        }

        #region IView Members
        /// <summary>
        /// Queues FillCultures on the view's dispatcher at Normal priority and resumes after it has
        /// run; being async void, OnLoad can return to its caller before the cultures are filled.
        /// </summary>
        public async override void OnLoad()
        {
            try
            {
                await this.ViewDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(FillCultures));
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when initialize Wizard Language selection.", ex, "OnLoad");

            }
        }

        public override void OnClosing()
        {
            Dispose();
        }
        #endregion

        /// <summary>
        /// Builds a fresh collection and assigns it in one step, so the view gets a single
        /// CultureCollection change instead of one per item. Matching uses exact string equality on
        /// culture names: a current UI culture of "en-US" checks the "en-US" entry, and no match
        /// leaves nothing checked.
        /// </summary>
        private void FillCultures()
        {
            var cultures = new OptimizedObservableCollection<CultureBean>();
            cultures.AddRange(LocaleManager.DefaultCultureCollection);
            foreach (var cult in cultures)
            {
                cult.IsChecked = false;
            }
            this.CultureCollection = cultures;
            var selCult = this.CultureCollection.FirstOrDefault(culture => culture.CultureCode.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name));
            if (selCult != null) selCult.IsChecked = true;
        }
        #endregion
    }
}
