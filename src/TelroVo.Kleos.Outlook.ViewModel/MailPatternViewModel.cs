/*
 * Lets the user pick a mail template. It loads all templates and the recent ones once, keeps them
 * unfiltered, and shows filtered copies that are recomputed from the cached lists whenever
 * SearchKey changes, with no new service call. Picking a template goes back a page and then
 * publishes it as a SelectedTemplateEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The choice of the template a new mail is written from, among all templates and the ones
    /// used lately, filtered by name.
    /// </summary>
    public class MailPatternViewModel : PageViewModelBase, IMailPatternViewModel
    {
        private readonly IMailPatternService _mailPatternService;
        /// <summary>
        /// Starts empty, so filtering before the load finishes yields empty lists rather than
        /// failing.
        /// </summary>
        private List<TemplateInfo> _allTemplates = new List<TemplateInfo>();
        private List<TemplateInfo> _allRecentTemplates = new List<TemplateInfo>();
        private IEnumerable<TemplateInfo> _templates = Enumerable.Empty<TemplateInfo>();
        private IEnumerable<TemplateInfo> _recentTemplates = Enumerable.Empty<TemplateInfo>();
        /// <summary>
        /// Set only after loading, from the unfiltered recent list.
        /// </summary>
        private bool _thereIsRecentTemplates;
        private string _searchKey;
        private TemplateInfo _selectedTemplate;

        public MailPatternViewModel(IMessageBroker messageBroker, IMailPatternService mailPatternService, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _mailPatternService = mailPatternService;
        }

        public IEnumerable<TemplateInfo> Templates
        {
            get { return _templates; }
            set { SetProperty(ref _templates, value); }
        }

        public IEnumerable<TemplateInfo> RecentTemplates
        {
            get { return _recentTemplates; }
            set { SetProperty(ref _recentTemplates, value); }
        }

        public bool ThereIsRecentTemplates
        {
            get { return _thereIsRecentTemplates; }
            set { SetProperty(ref _thereIsRecentTemplates, value); }
        }

        /// <summary>
        /// The text the template names are filtered by.
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                if (SetProperty(ref _searchKey, value))
                {
                    // Filtering uses only the cached lists.
                    ApplyFilter();
                }
            }
        }

        /// <summary>
        /// The template chosen: the new mail hears of it, and the page goes back to it.
        /// </summary>
        public TemplateInfo SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                // A null selection is ignored, and so is choosing the same template again.
                if (SetProperty(ref _selectedTemplate, value) && value != null)
                {
                    NavigationService?.Back();
                    MessageBroker?.Publish<SelectedTemplateEvent, TemplateInfo>(value);
                }
            }
        }

        public override async Task OnDataLoaded()
        {
            // Without a service the lists stay empty.
            if (_mailPatternService == null)
            {
                return;
            }

            // Cancellation ends quietly and keeps the previous lists. Any other failure is
            // reported.
            try
            {
                await RunBusy(async () =>
                {
                    // Null results become empty lists. The service's own filter argument is left
                    // empty, and filtering is done locally.
                    _allTemplates = (await _mailPatternService.GetTemplates(string.Empty, CancellationToken))?.ToList() ?? new List<TemplateInfo>();
                    _allRecentTemplates = (await _mailPatternService.GetRecentTemplates(CancellationToken))?.ToList() ?? new List<TemplateInfo>();
                });
                // Based on the unfiltered list, so the flag stays true even when the search hides
                // every recent template.
                ThereIsRecentTemplates = _allRecentTemplates.Any();
                // Applies any SearchKey typed while loading.
                ApplyFilter();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        private void ApplyFilter()
        {
            Templates = Filter(_allTemplates);
            RecentTemplates = Filter(_allRecentTemplates);
        }

        private List<TemplateInfo> Filter(IEnumerable<TemplateInfo> templates)
        {
            if (string.IsNullOrEmpty(SearchKey))
            {
                // A copy, so the shown list is separate from the cached one.
                return templates.ToList();
            }
            // The search is a case-insensitive substring match: "LETT" matches "Cover letter".
            // Templates with a null name drop out only while searching.
            return templates.Where(x => x.Name != null && x.Name.IndexOf(SearchKey, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }
    }
}
