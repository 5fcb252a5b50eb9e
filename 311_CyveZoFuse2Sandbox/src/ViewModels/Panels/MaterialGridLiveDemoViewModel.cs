/*
 * Backs a live demo of a material grid: it fills an observable list with sample cards, and its
 * commands add, edit, remove and clear cards. Add and Edit publish a dialog through the event
 * aggregator, and CardDialogCompleted applies the result later, using the shared
 * _MaterialCardAdvancedViewModel and _IsEditing fields to know what was open. A CollectionChanged
 * handler gives the collection ownership of its cards: it initializes and watches each card that
 * is added, and disposes each card that is removed. Initialize must build the commands before the
 * cards, and Dispose releases both again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.Sandbox.ViewModels.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialGridLiveDemoViewModel : BaseViewModel, IRegionContextAware<MaterialGridViewModel>
    {
        #region Readonly Fields

        private readonly IEventAggregator _EventAggregator;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        #endregion


        #region Private Fields

        /// <summary>
        /// Holds the card being added or edited from the moment its dialog is published until
        /// CardDialogCompleted runs. Opening a second dialog before then replaces it.
        /// </summary>
        private MaterialCardAdvancedViewModel _MaterialCardAdvancedViewModel;
        /// <summary>
        /// Set only by EditCard, so CardDialogCompleted can tell an edit from an add. It is reset
        /// together with the field above.
        /// </summary>
        private bool _IsEditing;
        private MaterialGridViewModel _RegionContext;
        private ObservableCollection<MaterialCardViewModel> _MaterialCardViewModels;
        private ICommand _AddCardCommand;
        private ICommand _EditCardCommand;
        private ICommand _RemoveCardCommand;
        private ICommand _ClearCardsCommand;

        #endregion


        #region Properties

        public MaterialGridViewModel RegionContext
        {
            get => _RegionContext;
            set => SetProperty(ref _RegionContext, value);
        }

        public ObservableCollection<MaterialCardViewModel> MaterialCardViewModels
        {
            get => _MaterialCardViewModels;
            private set => SetProperty(ref _MaterialCardViewModels, value);
        }

        public ICommand AddCardCommand
        {
            get => _AddCardCommand;
            private set => SetProperty(ref _AddCardCommand, value);
        }

        public ICommand EditCardCommand
        {
            get => _EditCardCommand;
            private set => SetProperty(ref _EditCardCommand, value);
        }

        public ICommand RemoveCardCommand
        {
            get => _RemoveCardCommand;
            private set => SetProperty(ref _RemoveCardCommand, value);
        }

        public ICommand ClearCardsCommand
        {
            get => _ClearCardsCommand;
            private set => SetProperty(ref _ClearCardsCommand, value);
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Chains to the two-argument constructor with null for both dependencies. An instance
        /// built this way has no event aggregator, so AddCard and EditCard return without showing a
        /// dialog.
        /// </summary>
        public MaterialGridLiveDemoViewModel(IControlsExtendedFactory controlsExtendedFactory)
            : this(null, null)
        {
        }

        public MaterialGridLiveDemoViewModel(IEventAggregator eventAggregator, IControlsExtendedFactory controlsExtendedFactory)
            : base(null, null)
        {
            _EventAggregator = eventAggregator;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        #endregion


        #region IInitialize Implementation

        /// <summary>
        /// The IsInitialized guard makes repeat calls do nothing.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                // Commands must exist first: every seeded card takes EditCardCommand as its
                // SecondarySelectedCommand, and the CollectionChanged handler raises
                // CanExecuteChanged on the remove and clear commands as each card is added.
                InitializeCommands();
                InitializeCards();

                IsInitialized = true;
            }
        }

        #endregion


        #region IDispose Implementation

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                // Commands are nulled before the cards are cleared, so the CollectionChanged
                // events raised by ClearCards see null commands.
                DisposeCommands();
                DisposeCards();

                IsInitialized = false;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// The new card's title is the current item count, which includes the last card. After
        /// InitializeCards there are 29 items, so the first added card is titled "29".
        /// </summary>
        private void AddCard()
        {
            if (_EventAggregator != null)
            {
                _MaterialCardAdvancedViewModel = new MaterialCardAdvancedViewModel(_ControlsExtendedFactory)
                {
                    MaterialCardViewModel = new MaterialCardViewModel
                    {
                        MaterialColumn = new MaterialColumn
                        {
                            Columns = 6
                        },
                        Title = MaterialCardViewModels != null ? MaterialCardViewModels.Count.ToString() : string.Empty
                    }
                };

                var dialogViewModel = new DialogViewModel
                {
                    Title = DesignTimeStringIDs.AddCard.Item2,
                    Content = _MaterialCardAdvancedViewModel,
                    MessageBoxButton = MessageBoxButtons.OKCancel
                };
                // The same completion callback serves add and edit; the _IsEditing flag tells them
                // apart.
                dialogViewModel.AddCommand(new DelegateCommand<MessageBoxResults?>(CardDialogCompleted));

                _EventAggregator.GetEvent<ShowPopupViewEvent>().Publish(dialogViewModel);
            }
        }

        private bool CanClearCards()
        {
            return MaterialCardViewModels != null
                && MaterialCardViewModels.Count > 0;
        }

        private void ClearCards()
        {
            if (MaterialCardViewModels != null)
            {
                // Walks by index and removes one item at a time, so each removal raises
                // CollectionChanged with OldItems and the handler disposes that card. A Clear call
                // would raise a Reset event with no OldItems. Only null entries and cards whose
                // IsGridLinesRenderer is false are removed.
                for (var i = 0; i < MaterialCardViewModels.Count; i++)
                {
                    if (MaterialCardViewModels[i] == null ||
                        (MaterialCardViewModels[i] != null && !MaterialCardViewModels[i].IsGridLinesRenderer))
                    {
                        MaterialCardViewModels.RemoveAt(i);
                        // Stepping back makes the loop look again at the index the removed item
                        // occupied, now holding the next item. For example, with [A, B, R] where
                        // only R is a grid-lines renderer, A and then B are removed at index 0,
                        // and R stays.
                        i--;
                    }
                }
            }
        }

        private bool CanRemoveCard()
        {
            var result = false;

            if (MaterialCardViewModels != null)
            {
                // Any item that is null makes this lambda throw.
                result = MaterialCardViewModels.Any(p => p.IsSelected);
            }

            return result;
        }

        private void RemoveCard()
        {
            if (MaterialCardViewModels != null)
            {
                for (var i = 0; i < MaterialCardViewModels.Count; i++)
                {
                    if (MaterialCardViewModels[i] != null)
                    {
                        // Renumbers each remaining non-null card to its current index as the walk
                        // goes. Removing card 1 from titles 0, 1, 2 leaves cards titled 0 and 1.
                        MaterialCardViewModels[i].Title = i.ToString();

                        if (MaterialCardViewModels[i].IsSelected)
                        {
                            MaterialCardViewModels.Remove(MaterialCardViewModels[i]);
                            // Items after the removed one shift down by one, so the index is
                            // stepped back to retitle and test the item that moved into this slot.
                            i--;
                        }
                    }
                }
            }
        }

        private bool CanEditCard(MaterialCardViewModel viewModel)
        {
            return viewModel != null;
        }

        private void EditCard(MaterialCardViewModel viewModel)
        {
            if (viewModel != null && MaterialCardViewModels != null && _EventAggregator != null)
            {
                // Edits the card already in the collection rather than a copy, so changes made in
                // the dialog take effect whatever the result.
                _MaterialCardAdvancedViewModel = new MaterialCardAdvancedViewModel(_ControlsExtendedFactory)
                {
                    MaterialCardViewModel = viewModel
                };

                _IsEditing = true;

                var dialogViewModel = new DialogViewModel
                {
                    Title = DesignTimeStringIDs.EditCard.Item2,
                    Content = _MaterialCardAdvancedViewModel,
                    MessageBoxButton = MessageBoxButtons.OK
                };
                dialogViewModel.AddCommand(new DelegateCommand<MessageBoxResults?>(CardDialogCompleted));

                _EventAggregator.GetEvent<ShowPopupViewEvent>().Publish(dialogViewModel);
            }
        }

        private void CardDialogCompleted(MessageBoxResults? messageBoxResult)
        {
            // The shared fields are reset only when a card is pending. A cancelled or empty result
            // simply discards a card that was being added.
            if (_MaterialCardAdvancedViewModel != null && _MaterialCardAdvancedViewModel.MaterialCardViewModel != null)
            {
                if (messageBoxResult != null)
                {
                    switch (messageBoxResult.GetValueOrDefault())
                    {
                        // Only a confirmed add changes the collection; an edit needs no insert
                        // because the card is already in it.
                        case MessageBoxResults.OK when !_IsEditing:
                            _MaterialCardAdvancedViewModel.MaterialCardViewModel.SecondarySelectedCommand = EditCardCommand;

                            if (MaterialCardViewModels.Count == 0)
                            {
                                MaterialCardViewModels.Add(_MaterialCardAdvancedViewModel.MaterialCardViewModel);
                            }
                            else
                            {
                                // Inserts before the current last item, which after
                                // InitializeCards is the card built with new
                                // MaterialCardViewModel(true). With 29 items the new card goes to
                                // index 28, so that card stays last.
                                MaterialCardViewModels.Insert(MaterialCardViewModels.Count - 1, _MaterialCardAdvancedViewModel.MaterialCardViewModel);
                            }
                            break;
                    }
                }

                _MaterialCardAdvancedViewModel = null;
                _IsEditing = false;
            }
        }

        private void MaterialCardViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A removed card is unsubscribed and disposed, so the collection owns the lifetime of
            // every card it holds.
            if (e.OldItems != null)
            {
                foreach (MaterialCardViewModel viewModel in e.OldItems)
                {
                    if (viewModel != null)
                    {
                        viewModel.PropertyChanged -= MaterialCardViewModels_PropertyChanged;
                        viewModel.Dispose();
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (MaterialCardViewModel viewModel in e.NewItems)
                {
                    if (viewModel != null)
                    {
                        // Cards are initialized only when they enter the collection. A card from
                        // AddCard stays uninitialized while its dialog is open.
                        viewModel.PropertyChanged += MaterialCardViewModels_PropertyChanged;
                        viewModel.Initialize();
                    }
                }
            }

            // Both commands depend on the item count, so their CanExecute is re-queried after
            // every change.
            RaiseCanExecuteChanged(RemoveCardCommand);
            RaiseCanExecuteChanged(ClearCardsCommand);
        }

        private void MaterialCardViewModels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes affect CanRemoveCard. An event whose PropertyName is null
            // would throw on this Equals call.
            if (e.PropertyName.Equals(nameof(MaterialCardViewModel.IsSelected), StringComparison.Ordinal))
            {
                RaiseCanExecuteChanged(RemoveCardCommand);
            }
        }

        private void InitializeCommands()
        {
            AddCardCommand = new DelegateCommand(AddCard); // Always available
            EditCardCommand = new DelegateCommand<MaterialCardViewModel>(EditCard, CanEditCard);
            RemoveCardCommand = new DelegateCommand(RemoveCard, CanRemoveCard);
            ClearCardsCommand = new DelegateCommand(ClearCards, CanClearCards);
        }

        private void InitializeCards()
        {
            MaterialCardViewModels = new ObservableCollection<MaterialCardViewModel>();
            MaterialCardViewModels.CollectionChanged += MaterialCardViewModels_CollectionChanged;

            // The value carries over between iterations; index 0 keeps the starting 12.
            var columns = 12;

            // Sets the column width for each seeded card by index: 1 card of 12, 2 of 6, 3 of 4, 4
            // of 3, 6 of 2 and 12 of 1. Each group adds up to 12, giving 28 cards titled 0 to 27.
            for (var i = 0; i < 28; i++)
            {
                if (i >= 1 && i < 3)
                {
                    columns = 6;
                }
                else if (i >= 3 && i < 6)
                {
                    columns = 4;
                }
                else if (i >= 6 && i < 10)
                {
                    columns = 3;
                }
                else if (i >= 10 && i < 16)
                {
                    columns = 2;
                }
                else if (i >= 16)
                {
                    columns = 1;
                }

                // The title is read before the Add, so it equals this card's index.
                var viewModel = new MaterialCardViewModel()
                {
                    MaterialColumn = new MaterialColumn
                    {
                        Columns = columns
                    },
                    SecondarySelectedCommand = EditCardCommand,
                    Title = MaterialCardViewModels != null ? MaterialCardViewModels.Count.ToString() : string.Empty
                };

                MaterialCardViewModels.Add(viewModel);
            }

            // Added last so that later inserts from CardDialogCompleted always go in front of it.
            MaterialCardViewModels.Add(new MaterialCardViewModel(true));
        }

        private void DisposeCommands()
        {
            AddCardCommand = null;
            EditCardCommand = null;
            RemoveCardCommand = null;
            ClearCardsCommand = null;
        }

        private void DisposeCards()
        {
            // Removes the removable cards while the handler is still attached, so they are
            // disposed before the collection is released.
            ClearCards();

            if (MaterialCardViewModels != null)
            {
                MaterialCardViewModels.CollectionChanged -= MaterialCardViewModels_CollectionChanged;
                MaterialCardViewModels = null;
            }
        }

        #endregion


        #region DesignTimeStringIDs Class

        /// <summary>
        /// Pairs a key with an ObjectName and is passed by type to AddStrings in Initialize. Of
        /// these, only the Item2 values of AddCard and EditCard are read here, as dialog titles.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> MaterialOptions = Tuple.Create("MaterialOptions", new ObjectName(-1L, "Material Options"));
            public static readonly Tuple<string, ObjectName> MaterialGrid = Tuple.Create("MaterialGrid", new ObjectName(-1L, "MaterialGrid"));
            public static readonly Tuple<string, ObjectName> MaterialCard = Tuple.Create("MaterialCard", new ObjectName(-1L, "MaterialCard"));
            public static readonly Tuple<string, ObjectName> AddCard = Tuple.Create("AddCard", new ObjectName(-1L, "Add Card"));
            public static readonly Tuple<string, ObjectName> RemoveCard = Tuple.Create("RemoveCard", new ObjectName(-1L, "Remove Card"));
            public static readonly Tuple<string, ObjectName> EditCard = Tuple.Create("EditCard", new ObjectName(-1L, "Edit Card"));
            public static readonly Tuple<string, ObjectName> ClearCards = Tuple.Create("ClearCards", new ObjectName(-1L, "Clear Cards"));
            public static readonly Tuple<string, ObjectName> Visibilities = Tuple.Create("Visibilities", new ObjectName(-1L, "Visibilities"));
            public static readonly Tuple<string, ObjectName> ShowShadow = Tuple.Create("ShowShadow", new ObjectName(-1L, "Show Shadow"));
        }

        #endregion
    }
}
