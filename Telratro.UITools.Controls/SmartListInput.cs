/*
 * Turns the RichTextBox from the template into a token list editor. Each item of Items or
 * ItemsSource is shown as an inline ContentControl in one paragraph, and text the user types
 * between those items is turned into new items. Typing a separator, or losing focus, schedules a
 * validation that raises ItemValidating for the run at the caret; if the handler accepts it, the
 * returned value is inserted into the collection at the index matching the run's place. Collection
 * changes come back through OnItemsChanged, which keeps the paragraph and the _containers list in
 * the same order. Runs of at least SuggestionInputLength characters raise SuggestionsRequested,
 * and the answers are shown in a popup list from which an item can be picked directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telratro.UITools.Extensions;
using Telratro.Utils;

namespace Telratro.UITools.Controls
{
    [TemplatePart(Name = "PART_RichTextBox", Type = typeof(RichTextBox))]
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(ContentControl))]
    [StyleTypedProperty(Property = "SuggestionItemContainerStyle", StyleTargetType = typeof(ListBoxItem))]
    [StyleTypedProperty(Property = "SuggestionListStyle", StyleTargetType = typeof(ListBox))]
    public class SmartListInput : ItemsControl
    {
        #region Definitions

        /// <summary>
        /// Null is coerced to a fresh copy of the default separators, so the property never reads
        /// as null and no instance shares the static array.
        /// </summary>
        public static readonly DependencyProperty SeparatorsProperty = DependencyProperty.Register("Separators", typeof (char[]), typeof (SmartListInput), new PropertyMetadata(null, null, CoerceSeparators));
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof (string), typeof (SmartListInput), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemBaselineOffsetProperty = DependencyProperty.Register("ItemBaselineOffset", typeof(double), typeof(SmartListInput), new PropertyMetadata(0d));
        public static readonly DependencyProperty SuggestionItemTemplateProperty = DependencyProperty.Register("SuggestionItemTemplate", typeof (DataTemplate), typeof (SmartListInput), new PropertyMetadata(null));
        public static readonly DependencyProperty SuggestionDisplayMemberPathProperty = DependencyProperty.Register("SuggestionDisplayMemberPath", typeof (string), typeof (SmartListInput), new PropertyMetadata(null));
        public static readonly DependencyProperty SuggestionItemContainerStyleProperty = DependencyProperty.Register("SuggestionItemContainerStyle", typeof (Style), typeof (SmartListInput), new PropertyMetadata(null));
        public static readonly DependencyProperty SuggestionListStyleProperty = DependencyProperty.Register("SuggestionListStyle", typeof (Style), typeof (SmartListInput), new PropertyMetadata(null));
        /// <summary>
        /// Minimum length of the run at the caret before suggestions are requested; with the
        /// default 3, typing "ab" hides the popup and "abc" requests suggestions.
        /// </summary>
        public static readonly DependencyProperty SuggestionInputLengthProperty = DependencyProperty.Register("SuggestionInputLength", typeof (int), typeof (SmartListInput), new PropertyMetadata(3));
        /// <summary>
        /// Both events use direct routing, so only handlers attached to this control see them; the
        /// handler's answers are read back from the event args as soon as RaiseEvent returns.
        /// </summary>
        public static readonly RoutedEvent ItemValidatingEvent = EventManager.RegisterRoutedEvent("ItemValidating", RoutingStrategy.Direct, typeof(EventHandler<ListInputItemValidationEventArgs>), typeof(SmartListInput));
        public static readonly RoutedEvent SuggestionsRequestedEvent = EventManager.RegisterRoutedEvent("SuggestionsRequested", RoutingStrategy.Direct, typeof (EventHandler<ListInputSuggestionsRequestedEventArgs>), typeof (SmartListInput));
        /// <summary>
        /// Tab and newline are separators by default and space is not, so by default Space types a
        /// normal space into the run.
        /// </summary>
        private static readonly char[] _defaultSeparators = new[] { ';', ',', '\t', '\n' };
        /// <summary>
        /// Containers in item order: entry i shows the item at index i of the collection, and the
        /// paragraph holds them in the same order with typed runs between them.
        /// </summary>
        private readonly IList<InlineItemContainer> _containers = new List<InlineItemContainer>();

        private RichTextBox _richTextBox;

        private Paragraph _paragraph;
        /// <summary>
        /// Set while ValidateInput edits the paragraph, so that RichTextBoxTextChanged ignores
        /// those edits instead of treating them as user deletions.
        /// </summary>
        private bool _validatingInput;
        /// <summary>
        /// Built from DisplayMemberPath and used for items only when ItemTemplate is null.
        /// </summary>
        private DataTemplate _displayMemberPathTemplate;
        private TextDecoration _errorUnderline;

        private ListBox _suggestionsBox;
        private Popup _suggestionsPopup;
        /// <summary>
        /// The window whose LocationChanged handler is attached; it is kept so that Unloaded can
        /// detach from the same window.
        /// </summary>
        private Window _window;

        #endregion

        static SmartListInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SmartListInput), new FrameworkPropertyMetadata(typeof (SmartListInput)));
        }

        public SmartListInput()
        {
            // Each instance gets its own copy, so changing the array of one control changes
            // neither the defaults nor other controls.
            Separators = _defaultSeparators.ToArray();

            CreateErrorUnderline();
            CreateSuggestionsPopup();

            Loaded += SmartListInput_Loaded;
            Unloaded += SmartListInput_Unloaded;
        }

        private void SmartListInput_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control isn't inside a Window; in that case the
            // popup doesn't follow window moves.
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }
            _window = window;
            window.LocationChanged += window_LocationChanged;
        }

        /// <summary>
        /// The window's handler is removed while the control is out of the tree, so the window
        /// neither keeps it alive nor gathers one handler per Loaded; Loaded adds it again.
        /// </summary>
        private void SmartListInput_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
            {
                _window.LocationChanged -= window_LocationChanged;
                _window = null;
            }
        }

        private void window_LocationChanged(object sender, EventArgs e)
        {
            // The popup sits at absolute screen coordinates, so when the window moves it is
            // reopened at the run's new position; this raises SuggestionsRequested again.
            if (_suggestionsPopup.IsOpen)
            {
                var run = GetCurrentRun();
                if (run == null)
                {
                    return;
                }
                ShowSuggestions(run);
            }
        }

        [TypeConverter(typeof(CharsConverter))]
        public char[] Separators
        {
            get { return (char[]) GetValue(SeparatorsProperty); }
            set { SetValue(SeparatorsProperty, value); }
        }

        private static object CoerceSeparators(DependencyObject d, object basevalue)
        {
            if (basevalue == null)
            {
                return _defaultSeparators.ToArray();
            }
            return basevalue;
        }

        public string InfoText
        {
            get { return (string) GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        public double ItemBaselineOffset
        {
            get { return (double) GetValue(ItemBaselineOffsetProperty); }
            set { SetValue(ItemBaselineOffsetProperty, value); }
        }

        public DataTemplate SuggestionItemTemplate
        {
            get { return (DataTemplate) GetValue(SuggestionItemTemplateProperty); }
            set { SetValue(SuggestionItemTemplateProperty, value); }
        }

        public string SuggestionDisplayMemberPath
        {
            get { return (string) GetValue(SuggestionDisplayMemberPathProperty); }
            set { SetValue(SuggestionDisplayMemberPathProperty, value); }
        }

        public Style SuggestionItemContainerStyle
        {
            get { return (Style) GetValue(SuggestionItemContainerStyleProperty); }
            set { SetValue(SuggestionItemContainerStyleProperty, value); }
        }

        public Style SuggestionListStyle
        {
            get { return (Style) GetValue(SuggestionListStyleProperty); }
            set { SetValue(SuggestionListStyleProperty, value); }
        }

        public int SuggestionInputLength
        {
            get { return (int) GetValue(SuggestionInputLengthProperty); }
            set { SetValue(SuggestionInputLengthProperty, value); }
        }

        public event EventHandler<ListInputItemValidationEventArgs> ItemValidating
        {
            add { AddHandler(ItemValidatingEvent, value); }
            remove { RemoveHandler(ItemValidatingEvent, value); }
        }

        public event EventHandler<ListInputSuggestionsRequestedEventArgs> SuggestionsRequested
        {
            add { AddHandler(SuggestionsRequestedEvent, value); }
            remove { RemoveHandler(SuggestionsRequestedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The control can't work without PART_RichTextBox, so a template lacking it throws
            // here.
            _richTextBox = GetTemplateChild("PART_RichTextBox") as RichTextBox;
            if (_richTextBox == null)
            {
                throw new InvalidOperationException("The template doesn't contain the mandatory part 'PART_RichTextBox'");
            }

            // A fresh document with a single paragraph; all items and all typed text live in this
            // paragraph.
            _paragraph = new Paragraph();
            _richTextBox.Document = new FlowDocument(_paragraph);
            // Containers of an earlier template belong to its paragraph; every item is placed anew.
            _containers.Clear();

            // Items added before any template existed were skipped by PopulateItems, because there
            // was no paragraph yet; they are placed here.
            PopulateItems(Items, 0);

            _richTextBox.PreviewTextInput += RichTextBoxPreviewTextInput;
            _richTextBox.PreviewKeyDown += RichTextBoxPreviewKeyDown;
            _richTextBox.TextChanged += RichTextBoxTextChanged;
            _richTextBox.LostFocus += RichTextBoxLostFocus;
            _richTextBox.LostKeyboardFocus += RichTextBoxLostFocus;
        }

        #region RichTextBox Events

        private void RichTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_validatingInput)
            {
                return;
            }

            // remove deleted items
            var containers = GetContainers();
            // Containers the user deleted from the text, for example with Backspace, are still in
            // _containers but no longer in the paragraph. ToList takes the difference first,
            // because removing the items changes _containers through OnItemsChanged while the lazy
            // Except would still be reading it.
            var deleted = _containers.Except(containers).ToList();
            foreach (var container in deleted)
            {
                // The item is removed from the collection, not just its container, so the data
                // stays in step with the text; _containers is updated by the Remove notification.
                RemoveItem(container.Item);
            }

            var run = GetCurrentRun();
            if (run == null)
            {
                return;
            }

            // Suggestions are requested again on every edit of the run for as long as it is long
            // enough.
            if (run.Text.Length >= SuggestionInputLength)
            {
                ShowSuggestions(run);
            }
            else
            {
                HideSuggestions();
            }
        }

        private void RichTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is checked. Marking the event handled
            // keeps the separator out of the run, and the run is validated once the timer fires.
            if (e.Text.Length > 0 && Separators.Contains(e.Text[0]))
            {
                e.Handled = true;
                DelayedValidateInput();
            }
        }

        private void RichTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab, Return and Space count as separators only when their character is in
            // Separators; handling the key then stops the RichTextBox from inserting a tab, a new
            // paragraph or a space.
            if (e.Key == Key.Tab && Separators.Contains('\t')
                || e.Key == Key.Return && Separators.Contains('\n')
                || e.Key == Key.Space && Separators.Contains(' '))
            {
                e.Handled = true;
                DelayedValidateInput();
            }
            else if (e.Key == Key.Down)
            {
                if (_suggestionsPopup.IsOpen)
                {
                    // Selecting and focusing the first suggestion moves keyboard focus into the
                    // popup, so the list's own KeyDown handler takes Return and Escape from there.
                    // If the first container isn't generated yet, only the selection changes.
                    _suggestionsBox.SelectedIndex = 0;
                    var item = _suggestionsBox.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                    if (item != null)
                    {
                        item.Focus();
                    }
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape is handled only when there is a popup to close; otherwise it passes on to
                // the RichTextBox.
                if (_suggestionsPopup.IsOpen)
                {
                    HideSuggestions();
                    e.Handled = true;
                }
            }
        }

        private void RichTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // If focus moved into the popup (for example via the Down key or a click), the popup
            // must stay open and the text unvalidated, so a suggestion can still be picked.
            if (!_suggestionsPopup.IsKeyboardFocusWithin)
            {
                // delay validation for 100ms because when a suggestion will be selected
                // we must not validate
                DelayedValidateInput();
                HideSuggestions();
            }
        }

        #endregion

        #region Input validation

        /// <summary>
        /// Runs ValidateInput on the UI thread about 100 ms later. The one-shot Timer fires on a
        /// thread-pool thread, disposes itself and marshals the call through the Dispatcher, since
        /// the paragraph may only be touched on the control's thread. The current run is read when
        /// the call runs, not when the separator was typed.
        /// </summary>
        private void DelayedValidateInput()
        {
            Timer timer = null;
            timer = new Timer(state =>
                              {
                                  timer.Dispose();
                                  Dispatcher.BeginInvoke(new Action(ValidateInput));
                              }, null, 100, Timeout.Infinite);
        }

        /// <summary>
        /// Asks ItemValidating about the run at the caret. On success the handler's Value becomes a
        /// new item at the index that matches the run's place between containers, and the typed run
        /// is removed. On failure the run stays and gets the dotted red underline.
        /// </summary>
        private void ValidateInput()
        {
            try
            {
                _validatingInput = true;

                // With the caret outside any Run, for example next to an item or in an empty
                // paragraph, there is nothing to validate.
                var run = GetCurrentRun();
                if (run == null)
                {
                    return;
                }


                var args = new ListInputItemValidationEventArgs(run.Text);
                RaiseEvent(args);

                if (args.IsValid)
                {
                    // The position is taken before AddItem, because inserting the item adds a
                    // container and would move the following containers up by one.
                    int index = GetInsertionPosition(run);
                    AddItem(args.Value, index);
                    // The typed run is dropped once the item is added, while _validatingInput is
                    // still set.
                    _paragraph.Inlines.Remove(run);
                }
                else
                {
                    run.TextDecorations.Add(_errorUnderline);
                }
            }
            finally
            {
                _validatingInput = false;
            }
        }

        /// <summary>
        /// Returns the Run that holds the caret, or null when the caret's parent is some other
        /// element such as the paragraph.
        /// </summary>
        private Run GetCurrentRun()
        {
            return _richTextBox.CaretPosition.Parent as Run;
        }

        /// <summary>
        /// An inline that hosts one item's ContentControl; the item is read back from the child's
        /// DataContext, which CreateContainerForItem sets.
        /// </summary>
        private class InlineItemContainer : InlineUIContainer
        {
            public InlineItemContainer(UIElement child)
                : base(child)
            {
            }

            public object Item
            {
                get { return ((FrameworkElement)Child).DataContext; }
            }
        }

        /// <summary>
        /// Counts containers in paragraph order up to the first one that starts after the run; that
        /// count is the collection index for a new item typed there. Example: with items A, B and C
        /// and the run typed between A and B, B is the first container after the run, at index 1,
        /// so the new item goes to index 1. A run after C finds no such container and gives
        /// _containers.Count, which is 3.
        /// </summary>
        private int GetInsertionPosition(Run run)
        {
            var delimiter = _paragraph.Inlines.OfType<InlineItemContainer>().Select((item, idx) => new {item, Index = idx}).FirstOrDefault(i => i.item.ContentStart.CompareTo(run.ContentStart) > 0);
            if (delimiter == null)
            {
                return _containers.Count;
            }

            return delimiter.Index;
        }

        private void AddItem(object item, int index)
        {
            // With an IList ItemsSource the change is made on the source, and the container then
            // appears when the source raises its change notification; otherwise Items is changed
            // directly.
            var list = ItemsSource as IList;
            if (list != null)
            {
                list.Insert(index, item);
            }
            else
            {
                Items.Insert(index, item);
            }
        }

        private void RemoveItem(object item)
        {
            var list = ItemsSource as IList;
            if (list != null)
            {
                list.Remove(item);
            }
            else
            {
                Items.Remove(item);
            }
        }

        #endregion

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // The paragraph is brought in line with each kind of collection change; an unknown
            // action throws.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItemContainers(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItemContainers(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ReplaceItemContainers(e);
                    break;
                case NotifyCollectionChangedAction.Move:
                    MoveItemContainers(e);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ResetItemContainers();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does nothing before a template is applied, because OnApplyTemplate places all items
        /// then. The first item is placed by index and each following one straight after the
        /// previous, so a batch stays together. Example: adding X and Y at index 2 to A, B and C
        /// puts X after B and Y after X, giving A, B, X, Y, C.
        /// </summary>
        private void PopulateItems(IList items, int startingIndex)
        {
            if (_paragraph == null)
            {
                return;
            }

            Inline previous = null;
            int index = startingIndex;
            foreach (var item in items)
            {
                var container = CreateContainerForItem(item);

                if (previous != null)
                {
                    previous = InsertContainer(container, index, previous);
                }
                else
                {
                    previous = InsertContainer(container, index);
                }

                index++;
            }
        }

        private void AddItemContainers(NotifyCollectionChangedEventArgs e)
        {
            PopulateItems(e.NewItems, e.NewStartingIndex);
        }

        /// <summary>
        /// Places the container after previous or, when there is no previous, at the very start of
        /// the paragraph ahead of any typed text, and records it at index in _containers.
        /// </summary>
        private Inline InsertContainer(InlineItemContainer container, int index, Inline previous)
        {
            if (previous != null)
            {
                _paragraph.Inlines.InsertAfter(previous, container);
            }
            else
            {
                if (_paragraph.Inlines.Count > 0)
                {
                    _paragraph.Inlines.InsertBefore(_paragraph.Inlines.First(), container);
                }
                else
                {
                    _paragraph.Inlines.Add(container);
                }
            }
            _containers.Insert(index, container);
            return container;
        }

        /// <summary>
        /// Index 0 goes to the front. An index past the end is clamped to _containers.Count, so the
        /// container follows the last one: index 7 with 3 containers becomes 3, and the container
        /// goes after _containers[2].
        /// </summary>
        private Inline InsertContainer(InlineItemContainer container, int index)
        {
            if (index == 0)
            {
                return InsertContainer(container, index, null);
            }

            if (index > _containers.Count)
            {
                index = _containers.Count;
            }

            var previous = _containers[index - 1];
            return InsertContainer(container, index, previous);
        }

        /// <summary>
        /// The item becomes the DataContext and, through an empty Binding, also the Content. The
        /// template is ItemTemplate when that is set, else the DisplayMemberPath template, else
        /// null.
        /// </summary>
        private InlineItemContainer CreateContainerForItem(object item)
        {
            var content = new ContentControl
            {
                DataContext = item,
                Style = ItemContainerStyle
            };
            content.ContentTemplate = ItemTemplate ?? _displayMemberPathTemplate;
            // ItemBaselineOffset is applied as the attached TextBlock.BaselineOffset on the hosted
            // control.
            content.SetValue(TextBlock.BaselineOffsetProperty, ItemBaselineOffset);
            content.SetBinding(ContentControl.ContentProperty, new Binding());

            return new InlineItemContainer(content);
        }

        /// <summary>
        /// Containers are matched by Equals on their item. When two items are equal, the first
        /// container in list order is the one removed; items without a container are skipped.
        /// </summary>
        private void RemoveItemContainers(NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in e.OldItems)
            {
                // find container for item and remove it.
                var container = _containers.FirstOrDefault(c => Equals(c.Item, item));
                if (container == null)
                {
                    continue;
                }

                RemoveItemContainer(container);
            }
        }

        private void RemoveItemContainer(InlineItemContainer container)
        {
            if (_paragraph == null) return;

            // The next inline is read before removal, because the separator check needs the
            // container's neighbour.
            var next = container.NextInline;

            // remove container from paragraph
            _paragraph.Inlines.Remove(container);
            // ...from list
            _containers.Remove(container);

            // remove separator after container
            if (IsSeparator(next))
            {
                _paragraph.Inlines.Remove(next);
            }
        }

        /// <summary>
        /// Removes the containers of OldItems, then places NewItems starting at NewStartingIndex.
        /// </summary>
        private void ReplaceItemContainers(NotifyCollectionChangedEventArgs e)
        {
            RemoveItemContainers(e);
            AddItemContainers(e);
        }

        /// <summary>
        /// A move is handled as removing the old containers and placing the same items again at
        /// NewStartingIndex.
        /// </summary>
        private void MoveItemContainers(NotifyCollectionChangedEventArgs e)
        {
            RemoveItemContainers(e);
            AddItemContainers(e);
        }

        private void ResetItemContainers()
        {
            if (_paragraph == null) return;

            // ToList copies the list, because RemoveItemContainer removes from _containers while
            // it is being walked.
            foreach (var container in _containers.ToList())
            {
                RemoveItemContainer(container);
            }

            // Typed runs that belong to no item are also wiped, then the items the collection
            // holds now (a new ItemsSource, or a reset one) are placed.
            _paragraph.Inlines.Clear(); // to remove empty inlines we simply clear the paragraph
            PopulateItems(Items, 0);
        }

        /// <summary>
        /// A Run counts as a separator only when its text, trimmed of white space, is exactly ";";
        /// any other run after an item is kept.
        /// </summary>
        private static bool IsSeparator(Inline inline)
        {
            var run = inline as Run;
            return run != null && run.Text.Trim() == ";";
        }

        /// <summary>
        /// Returns the containers still in the paragraph, in text order; the result is evaluated
        /// afresh each time it is enumerated.
        /// </summary>
        private IEnumerable<InlineItemContainer> GetContainers()
        {
            return _paragraph.Inlines.OfType<InlineItemContainer>();
        }

        protected override void OnDisplayMemberPathChanged(string oldDisplayMemberPath, string newDisplayMemberPath)
        {
            base.OnDisplayMemberPathChanged(oldDisplayMemberPath, newDisplayMemberPath);
            // Containers created from now on use the new template; existing containers keep the
            // template they were created with.
            _displayMemberPathTemplate = CreateTemplateForDisplayMemberPath(newDisplayMemberPath);
        }

        /// <summary>
        /// With a null or empty path no template is built; otherwise each item is shown as a
        /// TextBlock whose Text is bound to the path on the item.
        /// </summary>
        private static DataTemplate CreateTemplateForDisplayMemberPath(string displayMemberPath)
        {
            if (displayMemberPath.IsNullOrEmpty())
            {
                return null;
            }

            var factory = new FrameworkElementFactory(typeof (TextBlock));
            factory.SetBinding(TextBlock.TextProperty, new Binding(displayMemberPath));

            return new DataTemplate
            {
                VisualTree = factory
            };
        }

        private void CreateErrorUnderline()
        {
            // A red pen of width 1, dashed 1 on and 3 off, drawn as an underline; one decoration
            // object is shared by every rejected run.
            var pen = new Pen(Brushes.Red, 1);
            pen.DashStyle = new DashStyle(new[] { 1.0, 3.0 }, 0.0);
            _errorUnderline = new TextDecoration
            {
                Pen = pen,
                Location = TextDecorationLocation.Underline
            };
        }

        /// <summary>
        /// The list's template, display path, container style and style are bound to this control's
        /// suggestion properties, so changing those properties restyles the list at once.
        /// </summary>
        private void CreateSuggestionsPopup()
        {
            _suggestionsBox = new ListBox();
            _suggestionsBox.SetBinding(ItemsControl.ItemTemplateProperty, new Binding("SuggestionItemTemplate") { Source = this });
            _suggestionsBox.SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding("SuggestionDisplayMemberPath") { Source = this });
            _suggestionsBox.SetBinding(ItemsControl.ItemContainerStyleProperty, new Binding("SuggestionItemContainerStyle") { Source = this });
            _suggestionsBox.SetBinding(StyleProperty, new Binding("SuggestionListStyle") { Source = this });
            _suggestionsBox.MouseLeftButtonUp += SuggestionsBoxMouseLeftButtonUp;
            _suggestionsBox.KeyDown += SuggestionsBoxKeyDown;

            // Bottom placement is replaced by Absolute each time ShowSuggestions opens the popup.
            _suggestionsPopup = new Popup
            {
                Placement = PlacementMode.Bottom,
                Child = _suggestionsBox,
                AllowsTransparency = false
            };
        }

        private void SuggestionsBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return accepts the selected suggestion; with nothing selected, ValidateSuggestion
            // returns without any change.
            if (e.Key == Key.Return)
            {
                ValidateSuggestion(_suggestionsBox.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (_suggestionsPopup.IsOpen)
                {
                    HideSuggestions();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only a click on or inside a ListBoxItem accepts a suggestion, and the suggestion taken
        /// is that item's DataContext.
        /// </summary>
        private void SuggestionsBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ensure that we really clicked on an item
            var item = ((DependencyObject) e.OriginalSource).FindAncestor<ListBoxItem>(this);
            if (item == null)
            {
                return;
            }
            ValidateSuggestion(item.DataContext);
        }

        /// <summary>
        /// Asks SuggestionsRequested for matches to the run's text. A non-empty answer becomes the
        /// list's source, its first entry is preselected, and the popup opens at the screen point
        /// under the run's first character; a null or empty answer closes the popup.
        /// </summary>
        private void ShowSuggestions(Run run)
        {
            var args = new ListInputSuggestionsRequestedEventArgs(run.Text);
            RaiseEvent(args);

            if (args.Suggestions != null
                && args.Suggestions.Count > 0)
            {
                // The rectangle of the run's first character, taken relative to the RichTextBox,
                // is converted to screen coordinates for Absolute placement.
                var rect = run.ContentStart.GetCharacterRect(LogicalDirection.Forward);
                var point = _richTextBox.PointToScreen(rect.BottomLeft);

                _suggestionsBox.ItemsSource = args.Suggestions;
                _suggestionsBox.SelectedIndex = 0;

                _suggestionsPopup.Placement = PlacementMode.Absolute;
                _suggestionsPopup.HorizontalOffset = point.X;
                _suggestionsPopup.VerticalOffset = point.Y;
                _suggestionsPopup.IsOpen = true;
            }
            else
            {
                HideSuggestions();
            }
        }

        private void HideSuggestions()
        {
            _suggestionsPopup.IsOpen = false;
        }

        /// <summary>
        /// Puts a picked suggestion in place of the typed run without raising ItemValidating. The
        /// item goes to the run's collection index, the run is removed, the caret moves just past
        /// the new container, and focus returns to the RichTextBox.
        /// </summary>
        private void ValidateSuggestion(object item)
        {
            if (item == null)
            {
                return;
            }

            var run = GetCurrentRun();
            if (run == null)
            {
                return;
            }

            var index = GetInsertionPosition(run);
            _paragraph.Inlines.Remove(run);
            AddItem(item, index);

            // positions caret after the inserted item
            var container = _containers.ElementAtOrDefault(index);
            // ElementAtOrDefault yields null when no container exists at index, and the caret is
            // then left alone.
            if (container != null)
            {
                _richTextBox.CaretPosition = container.ContentEnd.GetNextInsertionPosition(LogicalDirection.Forward);
            }

            HideSuggestions();
            _richTextBox.Focus();
        }
    }
}
