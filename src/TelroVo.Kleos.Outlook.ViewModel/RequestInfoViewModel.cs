/*
 * Wraps a template question and writes each edit straight into the wrapped object, so the object
 * GetInnerObject returns carries the user's changes. A typed answer goes through the Answer
 * setter, which converts dates and, for numeric types, runs RegexValidationRule and raises
 * ErrorsChanged so the view can show the error text. List and tree items are built once in the
 * constructor, and the chosen ones only become an answer string when GetInnerObject is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.RuleValidation;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// One question of a mail template, with the answer the user gives: typed, chosen in a list or
    /// in a tree. A number that is not one is reported as an error of the answer.
    /// </summary>
    public class RequestInfoViewModel : ViewModelBase, IRequestInfoViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Dates are stored as eight digits, year then month then day, in the invariant culture, so
        /// the stored text does not depend on the user's settings.
        /// </summary>
        private const string DateFormat = "yyyyMMdd";

        private readonly TemplateRequestInfo _request;
        /// <summary>
        /// Errors by property name. Only Answer is ever filled, and a key holding an empty
        /// collection counts as no error.
        /// </summary>
        private readonly Dictionary<string, ICollection<string>> _errors = new Dictionary<string, ICollection<string>>();
        private string _error;
        private ListItem _selectedListItem;
        private bool _checkedNumber;

        public RequestInfoViewModel(TemplateRequestInfo request, string error)
        {
            // _request must be set before IsMultiple is read below, because that property reads
            // MultiSelection from it.
            _request = request ?? throw new ArgumentNullException(nameof(request));
            _error = error;
            if (request.InputType == InputType.DATE && string.IsNullOrEmpty(request.Answer))
            {
                // The date picker shows today for an empty answer: the answer is that day.
                request.Answer = DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (request.List != null)
            {
                ListView = ListMapper.GenerateList(request.List, IsMultiple);
            }
            if (request.Tree != null)
            {
                TreeList = TreeViewMapper.GenerateTree(request.Tree);
            }
            // Each text change goes through the Answer setter, so the answer is converted and
            // checked on every change the view sends.
            TextChangedTextBoxCommand = new DelegateCommand<string>(text => Answer = text);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public InputType InputType
        {
            get { return _request.InputType; }
        }

        public string Question
        {
            get { return _request.Question; }
            set
            {
                _request.Question = value;
                OnPropertyChanged();
            }
        }

        public string Help
        {
            get { return _request.Help; }
            set
            {
                _request.Help = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The text shown when the answer is not valid.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        public bool MultiSelection
        {
            get { return _request.MultiSelection; }
            set
            {
                _request.MultiSelection = value;
                OnPropertyChanged();
            }
        }

        public bool Multiline
        {
            get { return _request.Multiline; }
            set
            {
                _request.Multiline = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The answer; a date is kept as yyyyMMdd, a number is checked.
        /// </summary>
        public string Answer
        {
            get { return _request.Answer; }
            set
            {
                // Only DATE answers are converted. Every other type is stored exactly as given,
                // including null.
                _request.Answer = InputType == InputType.DATE ? ToDateAnswer(value) : value;
                OnPropertyChanged();
                Validate();
            }
        }

        public List<ListItem> ListView { get; set; }

        public ListItem SelectedListItem
        {
            get { return _selectedListItem; }
            set { SetProperty(ref _selectedListItem, value); }
        }

        public List<TreeItemWrapper> TreeList { get; set; }

        /// <summary>
        /// Whether the answer was checked as a valid number.
        /// </summary>
        public bool CheckedNumber
        {
            get { return _checkedNumber; }
            set { SetProperty(ref _checkedNumber, value); }
        }

        public bool HasErrors
        {
            // True when any property has at least one message. After a valid answer Validate
            // stores an empty collection, which leaves this false.
            get { return _errors.Values.Any(x => x.Count > 0); }
        }

        public DelegateCommand<string> TextChangedTextBoxCommand { get; }

        private bool IsMultiple
        {
            get { return MultiSelection || InputType == InputType.MULTI_LIST; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for the errors of the whole object, and none are kept for it.
            return propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The question with its answer as the server reads it, taken from the list or the tree
        /// when the question has one.
        /// </summary>
        public TemplateRequestInfo GetInnerObject()
        {
            switch (InputType)
            {
                case InputType.LIST:
                case InputType.MULTI_LIST:
                case InputType.Combobox:
                    if (ListView != null)
                    {
                        // A single-choice list takes its answer from SelectedListItem, and a
                        // multi-choice list from its checked items. With nothing chosen the answer
                        // is only the end mark.
                        _request.Answer = ListMapper.GenerateAnswer(ListView, SelectedListItem, IsMultiple);
                    }
                    break;
                case InputType.TREE:
                    if (TreeList != null)
                    {
                        // A single-choice tree yields at most one node, and a null result is
                        // filtered out, leaving only the end mark. For example, nodes a and b
                        // checked in a multi-selection tree give "a,b|".
                        var chosen = IsMultiple
                            ? TreeViewMapper.FindItemMultiSelection(TreeList)
                            : new[] { TreeViewMapper.FindItemChecked(TreeList) }.Where(x => x != null);
                        _request.Answer = string.Join(",", chosen.Select(x => x.Id)) + ListMapper.AnswerEnd;
                    }
                    break;
            }
            // The object given to the constructor is returned, now holding the answer. Other input
            // types keep whatever Answer last stored.
            return _request;
        }

        private void Validate()
        {
            // Only numeric types are checked, so a text or date answer never gets an error entry.
            if (InputType != InputType.NUMBER && InputType != InputType.Integer && InputType != InputType.DOUBLE && InputType != InputType.Double)
            {
                return;
            }

            // An empty answer passes the pattern but does not count as a checked number. "" gives
            // CheckedNumber false with no error. "12,5" on a Double question gives true, while on
            // an Integer question it gives false with Error as the message.
            CheckedNumber = RegexValidationRule.ValidateNumber(Answer, InputType, Error, out var errors) && !string.IsNullOrEmpty(Answer);
            _errors[nameof(Answer)] = errors;
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Answer)));
            OnPropertyChanged(nameof(HasErrors));
        }

        private static string ToDateAnswer(string value)
        {
            if (string.IsNullOrWhiteSpace(value)
                || DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                return value;
            }

            // The invariant culture is tried before the user's culture, so text that both can read
            // takes the invariant reading. Any time of day is dropped by the format.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return date.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
