using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

namespace CyveZo.Fuse.Library.UndoRedo
{
    /// <summary>
    /// here is the public interface to the undo/redo framework
    /// </summary>
    public class UndoRedo : INotifyPropertyChanged
    {
        private static class LocalConstants
        {
            /// <summary>
            /// Identifies the default 'Global' StackName
            /// </summary>
            public const string GlobalStackName = "Global";
        }

        #region enums

        /// <summary>
        /// Identifies the mode of operation of a transacton 
        /// </summary>
        public enum TransactionModes
        {
            /// <summary>
            /// (the default mode) 
            /// - A first record action invoked outside  any Start/End transaction will automatically start a transaction that will contain exactly one record.
            /// - When Record is invoked from within a Start/End Transaction, the (first) record will be added to the current transaction (and so any subsequent calls to Record) 
            /// </summary>
            Create,

            /// <summary>
            /// Used to identify that the current transacton should be appended to (as opposed to the UndoRedo creating new transactions)
            /// </summary>
            Append,

            /// <summary>
            /// Identifies that both the Record and the Start/End Transactions are suspended
            /// </summary>
            Suspend,
            TransactionOnly,
            UndoOnly
        }

        #endregion enums

        #region fields

        private Dictionary<string, Stack<Transaction>> undoStack;

        private Dictionary<string, Stack<Transaction>> redoStack;

        private Transaction currentTransaction;

        private bool resetRedo;

        private bool isUndo;

        private bool showRecords;

        private TransactionModes mode;

        private static UndoRedo instance;

        private static string stackName;

        #endregion fields

        #region events

        /// <summary>
        /// public event triggered when a transaction is pushed onto a stack
        /// </summary>
        public event EventHandler RaiseDirtyFlag;

        /// <summary>
        /// public event triggered when an undo or redo has been performed
        /// </summary>
        public event EventHandler UndoRedoInitiatedChange;        
        #endregion events

        #region properties

        /// <summary>
        /// Gets a value indicating whether an undo can be performed.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                // An unknown stack name reads as false instead of throwing from the indexer.
                if (!this.undoStack.ContainsKey(StackName))
                {
                    return false;
                }

                return this.undoStack[StackName].Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a redo can be performed.
        /// </summary>
        public bool CanRedo
        {
            get
            {
                if (!this.redoStack.ContainsKey(StackName))
                {
                    return false;
                }

                return this.redoStack[StackName].Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the mode of operation of a transacton.
        /// </summary>
        public TransactionModes Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                // Append needs an open transaction to add entries to.
                if (value == TransactionModes.Append && this.currentTransaction == null)
                {
                    throw new NullReferenceException("There is no active transaction to append to");
                }

                this.mode = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether record entries are shown in the history list.
        /// </summary>
        public bool ShowRecords
        {
            get
            {
                return this.showRecords;
            }

            set
            {
                this.showRecords = value;
                // History is re-sent because record lines are included only while ShowRecords is
                // true.
                this.NotifyHistory();
            }
        }

        /// <summary>
        /// Gets the transaction history for the active undostack
        /// </summary>
        public History UndoTransactionHistory
        {
            get
            {
                return this.GetUndoHistory(UndoRedo.StackName);
            }
        }

        /// <summary>
        /// Gets the transaction history for the active redo stack.
        /// </summary>
        public History RedoTransactionHistory
        {
            get
            {
                return this.GetRedoHistory(UndoRedo.StackName);
            }
        }

        /// <summary>
        /// Gets the descriptive name of the current transaction.
        /// </summary>
        public string TransactionName
        {
            get
            {
                if (this.currentTransaction != null)
                {
                    return this.currentTransaction.Name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the current instance /singleton of the undo redo framework.
        /// </summary>
        public static UndoRedo Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the current undo stack name.
        /// </summary>
        public static string StackName
        {
            get
            {
                // A null or empty name always resolves to the Global stack.
                if (string.IsNullOrEmpty(stackName))
                {
                    stackName = LocalConstants.GlobalStackName;
                }

                return stackName;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    stackName = LocalConstants.GlobalStackName;
                }
                else
                {
                    stackName = value;
                }

                // Changing the name switches the stack used by undo, redo, history and new pushes
                // all at once.
                Instance.NotifyBindings();
            }
        }

        /// <summary>
        /// Gets all undo stack names in the undoStack..
        /// </summary>
        public static List<string> StackNames
        {
            get { return Instance.undoStack.Keys.ToList<string>(); }
        }

        /// <summary>
        /// Gets or sets the maximum amount of transactions that are kept in the memory the default a "0" which is unlimited.
        /// </summary>
        public static int MaxTransaction { get; set; }

        /// <summary>
        /// Gets a value indicating whether a current transaction true, false.
        /// </summary>
        public static bool HasCurrentTransaction
        {
            get
            {
                return Instance.currentTransaction != null;
            }
        }

        #endregion properties

        // Events

        /// <summary>
        /// Allows Binding to know when properties have changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes the <see cref="UndoRedo" /> class.
        /// </summary>
        static UndoRedo()
        {
            instance = new UndoRedo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoRedo" /> class.
        /// </summary>
        public UndoRedo()
        {
            this.Reset();
        }

        /// <summary>
        /// Here is the main method to start a new transaction from a FrameworkElement databindings
        /// there will be one transaction pr. binding - or record entry pr. binding
        /// NOTE: Can only be used together with EndTransaction..
        /// </summary>
        /// <param name="source">The source frameworkelement being initiated</param>
        /// <param name="e">The dependencyproperty that raises the transaction</param>
        public static void StartFrameworkElementTransaction(object source, DataTransferEventArgs e)
        {
            FrameworkElement element = source as FrameworkElement;
            DependencyProperty property = e.Property;
            BindingBase bind = BindingOperations.GetBindingBase(element, property);
            if (bind != null)
            {
                // The value is read from the target element. For a MultiBinding it is later
                // converted back into one value per source binding.
                Instance.ProcessBinding(bind, element, property, element.GetValue(property));
            }
        }

        /// <summary>
        /// Start a transaction. Any record calls after this call will be associated with this transaction.
        /// NOTE: Can only be used together with EndTransaction..
        /// </summary>
        /// <param name="description">The descriptive name of the transaction </param>
        /// <returns>a boolean indicating if a new transaction has been initialized, false if a transaction is already active</returns>
        public static bool StartTransaction(string description)
        {
            return StartTransaction(description, null, null);
        }

        /// <summary>
        /// Start a transaction.. Any record calls after this call will be associated with this transaction.
        /// NOTE: Can only be used together with EndTransaction..
        /// </summary>
        /// <param name="description">The descriptive name of the transaction </param>
        /// <param name="instance">The instance describing the owner of the value</param>
        /// <param name="property">The name of the property containing the value to be stored in the undostack</param>
        /// <returns>a boolean indicating if a new transaction has been initialized, false if a transaction is already active</returns>
        public static bool StartTransaction(string description, object instance, string property)
        {
            return StartTransaction(description, instance, property, null);
        }

        /// <summary>
        /// Start a transaction.. Any record calls after this call will be associated with this transaction.
        /// NOTE: Can only be used together with EndTransaction..
        /// </summary>
        /// <param name="description">The descriptive name of the transaction </param>
        /// <param name="instance">The instance describing the owner of the value</param>
        /// <param name="property">The name of the property containing the value to be stored in the undostack </param>
        /// <param name="value">The actual value - this will overrule an eventual properyname call</param>
        /// <returns>a boolean indicating if a new transaction has been initialized, false if a transaction is already active</returns>
        public static bool StartTransaction(string description, object instance, string property, object value)
        {
            // bool flag to enable the next transasction to check if it is on a higher level! 
            bool newTransaction = false;
            // In Append or Suspend mode no transaction is opened and false is returned. The record
            // goes into the current transaction, or is dropped under Suspend.
            if (Instance.Mode == TransactionModes.Create)
            {
                // first time this DataContext is assigned new values close the last transaction
                EndTransaction(true);
                // and create the new transaction
                Instance.currentTransaction = new Transaction();
                Instance.currentTransaction.Name = description;

                if (Instance.isUndo)
                {
                    // The transaction is pushed as soon as it is opened, before any entry is
                    // logged. During UndoChange isUndo is false, so it goes onto the redo stack
                    // instead.
                    Instance.AddTransactionToStack(Instance.undoStack);
                }
                else
                {
                    Instance.AddTransactionToStack(Instance.redoStack);
                }

                Instance.OnPropertyChanged("TransactionName");
                newTransaction = true;
            }

            // With the default null instance this call logs nothing, so the transaction starts
            // empty.
            Record(instance, property, value);

            return newTransaction;
        }

        /// <summary>
        /// EndTransaction will normally only end if it "started" the TransactionMode
        /// </summary>
        /// <param name="started">true if a StartTransaction has been opened - false if ignored</param> 
        public static void EndTransaction(bool started)
        {
            // with the creation of a new transaction we may need to close the redo rollback
            if (started && Instance.Mode != TransactionModes.Append && Instance.resetRedo)
            {
                // that is not allowed - we need to create a new transaction with any record
                Instance.currentTransaction = null;
                // Only reached from Create or Suspend mode, so ending an undo or redo here is what
                // lifts Suspend.
                Instance.Mode = TransactionModes.Create;
                Instance.OnPropertyChanged("TransactionName");
            }
        }

        /// <summary>
        /// The record wraps up the instance and property of a component value (class)
        /// Gets information from the property (probably expensive) 
        /// Used with the Start/EndTransaction surrounding method. 
        /// </summary>
        /// <param name="instance">The DataContext instance for the property</param>
        /// <param name="property">To the instance registered property - alternatively use reflection to find</param>
        /// <remarks>When only a single property has been changed, then the record method will raise it's own StartTransactionAutomating and calls the real record method</remarks>
        public static void Record(object instance, string property)
        {
            object value = null;

            if (instance != null && !string.IsNullOrWhiteSpace(property))
            {
                // Looks up a public instance property by exact name. If none is found, or its
                // value is null, the entry is logged without a stored value.
                PropertyInfo member = instance.GetType().GetProperty(property);

                if (member != null)
                {
                    value = member.GetValue(instance, null);
                }
            }

            Record(instance, property, value);
        }

        /// <summary>
        /// The record wraps up the instance and property of a component value (class)
        /// Gets information from the property (probably expensive) 
        /// Used with the Start/EndTransaction surrounding method. 
        /// </summary>
        /// <param name="instance">The DataContext instance for the property</param>
        /// <param name="property">To the instance registered property - alternatively use reflection to find</param>
        /// <param name="value">By passing in the value of the property</param>
        /// <remarks>When only a single property has been changed, then the record method will raise it's own StartTransactionAutomating and calls the real record method</remarks>
        public static void Record(object instance, string property, object value)
        {
            // A null instance or Suspend mode makes the call a silent no-op.
            if (Instance.Mode != TransactionModes.Suspend && instance != null)
            {
                RecordEntry entry = new RecordEntry(instance, property);
                // A null value is never stored, but the entry is still logged.
                if (value != null)
                {
                    entry.Store(value);
                }

                Record(entry);
            }
        }

        internal static void Record(RecordEntry record)
        {
            // Unlike the public overloads, this path does not check for Suspend.
            if (Instance.currentTransaction == null)
            {
                // this is not allowed - is should be checked prior to invoke this method..
                throw new NullReferenceException("Record call has been made without starting a transaction.");
            }

            Instance.currentTransaction.Log(record);
            Instance.NotifyHistory();
        }

        /// <summary>
        /// Undo the last change
        /// </summary>
        public static void UndoChange()
        {
            // check to ensure that we have undo's to perform
            if (Instance.undoStack.ContainsKey(StackName) && Instance.undoStack[StackName].Count > 0)
            {
                // get the transaction from the StackName
                Transaction newtransaction = Instance.undoStack[StackName].Pop();
                // With isUndo false, the transaction StartTransaction opens is pushed onto the
                // redo stack, and AddTransactionToStack leaves the redo stack uncleared. It must
                // be set back to true afterwards, or later user edits would also land on the redo
                // stack.
                Instance.isUndo = false;

                // open the undo change with a transaction - this puts it on the right stack soon..
                bool newTransaction = StartTransaction(newtransaction.Name);

                // Close the setting of new values
                Instance.Mode = UndoRedo.TransactionModes.Suspend;
                // Mode is Suspend here, so the public Record overloads ignore any calls made
                // during the rollback. The internal Record(RecordEntry) does not check Mode.
                newtransaction.Rollback();

                // Closes only when StartTransaction opened a transaction. Closing also returns
                // Mode from Suspend to Create.
                EndTransaction(newTransaction);
                Instance.isUndo = true;
            }

            Instance.NotifyBindings();
            Instance.OnUndoRedoInitiatedChange();
        }

        /// <summary>
        /// Virtually Undo all the operations on the current undostack (stackName)
        /// </summary>
        public static void UndoAll()
        {
            if (Instance.undoStack.ContainsKey(StackName))
            {
                var stack = Instance.undoStack[StackName];
                // get the transaction from the StackName
                if (stack != null && stack.Count > 0)
                {
                    // The count is read once, and each UndoChange pops one transaction.
                    UndoChange(stack.Count);
                }
            }
        }

        /// <summary>
        /// Virtually Redo all the operations on the current redostack (stackName)
        /// </summary>
        public static void RedoAll()
        {
            if (Instance.redoStack.ContainsKey(StackName))
            {
                var stack = Instance.redoStack[StackName];
                // get the transaction from the StackName
                if (stack != null && stack.Count > 0)
                {
                    RedoChange(stack.Count);
                }
            }
        }

        /// <summary>
        /// Redo the last Change
        /// </summary>
        public static void RedoChange()
        {
            // check to ensure that we have redo's to perform
            if (Instance.redoStack.ContainsKey(StackName) && Instance.redoStack[StackName].Count > 0)
            {
                // get the transaction from the StackName
                Transaction newtransaction = Instance.redoStack[StackName].Pop();
                // With resetRedo false, pushing the new transaction onto the undo stack keeps the
                // remaining redo transactions, and EndTransaction leaves the transaction open.
                Instance.resetRedo = false;

                // open the undo change with a transaction - this puts it on the right stack soon..
                bool needToClose = StartTransaction(newtransaction.Name);

                // Close the setting of new values
                Instance.Mode = UndoRedo.TransactionModes.Suspend;
                newtransaction.Rollback();

                // Must come before EndTransaction. While resetRedo is false, EndTransaction does
                // nothing and Mode stays Suspend.
                Instance.resetRedo = true;

                EndTransaction(needToClose);
            }

            Instance.NotifyBindings();
            Instance.OnUndoRedoInitiatedChange();
        }

        /// <summary>
        /// Undo ### of changes from the undoStack.
        /// </summary>
        /// <param name="steps">The number of undo's or redo's to activate</param>
        public static void UndoChange(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                UndoChange();
            }
        }

        /// <summary>
        /// Redo ### of changes from the redoStack.
        /// </summary>
        /// <param name="steps">The number of undo's or redo's to activate</param>
        public static void RedoChange(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                RedoChange();
            }
        }

        /// <summary>
        /// Clear the undo/redo stacks of the current stackname ! 
        /// </summary>
        public static void ClearStack()
        {
            ClearStack(StackName);
        }

        /// <summary>
        /// Clear all the undo/redo regarding  a certain undo stack !! 
        /// </summary>
        /// <param name="name">Select the stackname to clear whereafter both  the undo and redo stacks are cleared</param>
        public static void ClearStack(string name)
        {
            if (Instance.undoStack.ContainsKey(name))
            {
                Instance.undoStack[name].Clear();
            }

            if (Instance.redoStack.ContainsKey(name))
            {
                Instance.redoStack[name].Clear();
            }

            Instance.NotifyBindings();
        }

        /// <summary>
        /// Reset the internal fields of the UndoRedo
        /// </summary>
        public void Reset()
        {
            if (this.undoStack != null)
            {
                this.undoStack.Clear();
            }

            if (this.redoStack != null)
            {
                this.redoStack.Clear();
            }

            this.resetRedo = true;
            this.isUndo = true;
            this.showRecords = true;
            // Assigns the static field directly rather than through the StackName setter. That
            // setter calls Instance.NotifyBindings, and the static constructor runs Reset before
            // instance is assigned. Because stackName is static, Reset on any instance also resets
            // the active stack name for every instance.
            UndoRedo.stackName = "Global";
            this.mode = UndoRedo.TransactionModes.Create;

            this.undoStack = new Dictionary<string, Stack<Transaction>>();
            this.redoStack = new Dictionary<string, Stack<Transaction>>();

            // The Global stacks always exist after Reset, so StackNames starts with one name.
            this.undoStack.Add(stackName, new Stack<Transaction>());
            this.redoStack.Add(stackName, new Stack<Transaction>());
            this.NotifyBindings();
        }

        /// <summary>
        /// Gets the history on ONE of the undo stacks (can be used to check/debug what differnet states are allowed for)
        /// </summary>
        /// <param name="stack">The stackname in question</param>
        /// <returns>an observable History of transactions for the stack</returns>
        public History GetUndoHistory(string stack)
        {
            return this.GetTransactionHistory(this.undoStack, stack);
        }

        /// <summary>
        /// Gets the history on ONE of the redo stacks (can be used to check/debug what differnet states are allowed for)..
        /// </summary>
        /// <param name="stack">The stackname in question</param>
        /// <returns>an observable History of transactions for the stack</returns>
        public History GetRedoHistory(string stack)
        {
            return this.GetTransactionHistory(this.redoStack, stack);
        }

        private void AddTransactionToStack(Dictionary<string, Stack<Transaction>> stack)
        {
            if (!stack.ContainsKey(StackName))
            {
                stack.Add(StackName, new Stack<Transaction>());
                // A stack for a new name is created on its first push. StackNames is notified
                // because the key set changed.
                this.OnPropertyChanged("StackNames");
            }

            if (this.currentTransaction != null)
            {
                stack[StackName].Push(this.currentTransaction);
                // Raised on every push, including the pushes made while undoing or redoing.
                OnRaiseDirtyFlag();

                // if we "undo" a new stack we have to reset the redo - bit complicated but indeed true                 
                if (this.isUndo && this.resetRedo && this.redoStack.ContainsKey(StackName))
                {
                    // A new user transaction discards the redo history. isUndo is false during
                    // UndoChange and resetRedo is false during RedoChange, so their pushes keep
                    // it.
                    this.redoStack[StackName].Clear();
                }

                // Zero or a negative value means unlimited.
                if (MaxTransaction > 0)
                {
                    // Applies to whichever dictionary was pushed to, so the redo stack is capped
                    // as well.
                    LimitStack(stack);
                }

                this.NotifyBindings();
            }
        }

        /// <summary>
        /// Convert the transactions in the stacks(any that has been started with Start/EndTransaction) into a history 
        /// works regardless of the transactions being used again after an undo once
        /// to make them redoable - they will have the undostack (hence the _recordstacks._) - 
        /// are however tagged by the isUndo property when pushing transactions onto the stacks
        /// </summary>
        /// <param name="stack">The stack to construct From</param>
        /// <param name="name">The stackname to work on</param>
        /// <returns>the history ready to present in the UI</returns>
        private History GetTransactionHistory(Dictionary<string, Stack<Transaction>> stack, string name)
        {
            History history = new History();
            if (stack.ContainsKey(name) && stack[name].Count > 0)
            {
                // Reverse lists the oldest transaction first.
                foreach (Transaction transaction in stack[name].Reverse().ToList())
                {
                    StringBuilder transactionOutput = new StringBuilder();
                    transactionOutput.Append(transaction.Name);

                    if (this.ShowRecords)
                    {
                        int localcounter = 0;
                        foreach (RecordEntry record in transaction.Entries)
                        {
                            // {1} counts the lines already in history, not transactions. With
                            // ShowRecords on and a first transaction of two entries (three lines),
                            // the second transaction's entries are numbered 4.0 and 4.1.
                            transactionOutput.AppendFormat(CultureInfo.InvariantCulture, "{0}      {1}.{2}: {3} {4} changed [{5}]", new object[]
                            {
                                Environment.NewLine,
                                history.Count + 1, 
                                localcounter, 
                                record.DataContext,
                                record.Property,
                                record.Value
                            });
                            localcounter++;
                        }
                    }

                    string[] seperator = new[] { Environment.NewLine };
                    // Splitting makes the name and each entry line a separate item. A newline
                    // inside a name or value splits it as well.
                    string[] splittet = transactionOutput.ToString().Split(seperator, System.StringSplitOptions.None);

                    history.AddRange(splittet);
                }
            }
            else
            {
                // A missing or empty stack yields a single placeholder item rather than an empty
                // history.
                history.Add("<No Transaction>");
            }

            return history;
        }

        /// <summary>
        /// Notify all the bindings for known properties that the Undo/Redo-UserTransactionStack has changed
        /// NOTE: Not the Undo();Redo();
        /// </summary>
        private void NotifyBindings()
        {
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("StackName");
            this.OnPropertyChanged("StackNames");
            this.NotifyHistory();
        }

        /// <summary>
        /// Notify the bindings that the History has been building
        /// </summary>
        private void NotifyHistory()
        {
            this.OnPropertyChanged("UndoTransactionHistory");
            this.OnPropertyChanged("RedoTransactionHistory");
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Only the stack under the current StackName is trimmed.
        /// </summary>
        private static void LimitStack(Dictionary<string, Stack<Transaction>> stack)
        {
            if (stack[StackName].Count > MaxTransaction)
            {
                // A Stack enumerates newest first, so Reverse gives oldest first and RemoveAt(0)
                // drops the oldest. For example, MaxTransaction 3 with T1..T5 (T5 on top) drops T1
                // and T2. T3, T4 and T5 are then pushed back in that order, leaving T5 on top.
                List<Transaction> transactions = stack[StackName].Reverse().ToList();
                while (transactions.Count > MaxTransaction)
                {
                    transactions.RemoveAt(0);
                }

                stack[StackName].Clear();
                while (transactions.Count > 0)
                {
                    stack[StackName].Push(transactions[0]);
                    transactions.RemoveAt(0);
                }
            }
        }

        private void ProcessBinding(BindingBase bind, FrameworkElement element, DependencyProperty property, object value)
        {
            // initial description / might be overridden during transaction
            string description = element.Tag as string;
            Type type = bind.GetType();
            object context = null;
            bool started = false;
            // Matches the exact type name, so any other BindingBase type, including derived ones,
            // throws.
            switch (type.Name)
            {
                case "MultiBinding":
                    MultiBinding multi = bind as MultiBinding;

                    Type[] types = new Type[multi.Bindings.Count];
                    // only start a new transaction is the Mode property is set to Create (default value
                    for (int n = 0; n < multi.Bindings.Count; n++)
                    {
                        Binding b = multi.Bindings[n] as Binding;

                        // Only the first pass in Create mode opens a transaction. Switching to
                        // Append puts the remaining bindings and the Record calls below into that
                        // one transaction. context comes from the first binding and is used for
                        // every path.
                        if (Mode == TransactionModes.Create)
                        {
                            GetBindingDetails(b, element.DataContext, ref context, ref description);
                            started = StartTransaction(description);

                            // change to modeappend to let all the records be added to the one transaction
                            Mode = TransactionModes.Append;
                        }

                        // The property types for ConvertBack are found by treating each binding
                        // path as a public property name on context.
                        types[n] = context.GetType().GetProperty(b.Path.Path).PropertyType;
                    }

                    // ConvertBack must return one value per binding, in the order of
                    // multi.Bindings, because values[n] is recorded for Bindings[n].
                    object[] values = multi.Converter.ConvertBack(value, types, multi.ConverterParameter, multi.ConverterCulture) as object[];

                    for (int n = 0; n < multi.Bindings.Count; n++)
                    {
                        Record(context, (multi.Bindings[n] as Binding).Path.Path, values[n]);
                    }

                    if (started)
                    {
                        Mode = TransactionModes.Create;
                    }

                    EndTransaction(started);
                    break;

                case "Binding":
                    Binding binding = bind as Binding;
                    GetBindingDetails(binding, element.DataContext, ref context, ref description);
                    // A null target value records nothing and opens no transaction.
                    if (value != null)
                    {
                        // ok this seems really strange" but the trick is to get all the neccessary information and than for
                        // the last step use the true propertyname (we cannot do that in the first call to getdatacontext..
                        started = StartTransaction(description, context, binding.Path.Path, value);
                        EndTransaction(started);
                    }

                    break;

                default:
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Undo redo is currently not supporting {0}", type.Name));
            }
        }

        private static void GetBindingDetails(Binding binding, object datacontext, ref object context, ref string description)
        {
            // An explicit binding Source takes precedence over the element's DataContext.
            context = binding.Source == null ? datacontext : binding.Source;

            // Exact type comparison: an ObjectDataProvider is replaced by the object it provides,
            // but types derived from it are not.
            if (context.GetType() == typeof(ObjectDataProvider))
            {
                context = (context as ObjectDataProvider).Data;
            }

            if (string.IsNullOrEmpty(description))
            {
                // Falls back to the context's ToString text when the element's Tag holds no
                // string.
                description = string.Format(CultureInfo.InvariantCulture, "{0} transaction", context);
            }
        }

        private void OnRaiseDirtyFlag()
        {
            if (RaiseDirtyFlag != null)
            {
                RaiseDirtyFlag.Invoke(this, new EventArgs());
            }
        }

        private void OnUndoRedoInitiatedChange()
        {
            // The local copy means a handler removed between the check and the call is never
            // invoked as null.
            EventHandler handler = this.UndoRedoInitiatedChange;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
