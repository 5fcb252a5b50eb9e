// ReSharper disable InconsistentNaming

using System;

namespace Nibelung.CPD.Annotations
{
    /// <summary>
    /// Indicates that the marked element could be <c>null</c> under some circumstances.
    /// Useful for refactoring and for static code analysis.
    /// </summary>
    /// <example>
    /// <code>
    /// [CanBeNull] public object Test() { return null; }
    /// public void UseTest() {
    ///   var p = Test();
    ///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked element could never be <c>null</c>.
    /// Useful for refactoring and for static code analysis.
    /// </summary>
    /// <example>
    /// <code>
    /// [NotNull] public object Foo() {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method returns a collection whose items are always not <c>null</c>.
    /// Useful for refactoring and for static code analysis.
    /// </summary>
    /// <example>
    /// <code>
    /// [ItemNotNull] public IList&lt;int&gt; Foo() {
    ///   return new List&lt;int&gt;(); // Ok
    /// }
    /// [ItemNotNull] public IList&lt;string&gt; Bar() {
    ///   return new List&lt; string&gt;() { null }; // Warning: Collection item cannot be &lt;c&gt;null&lt;/c&gt;
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ItemNotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method returns a collection whose items could be <c>null</c>.
    /// Useful for refactoring and for static code analysis.
    /// </summary>
    /// <example>
    /// <code>
    /// [ItemCanBeNull] public IList&lt;int&gt; Foo() {
    ///   return new List&lt;int&gt;(); // Ok
    /// }
    /// [ItemCanBeNull] public IList&lt;string&gt; Bar() {
    ///   return new List&lt; string&gt;() { null }; // Ok
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ItemCanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor. The format string
    /// should be in <see cref="string.Format(string,object[])"/>-like form.
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod("message")]
    /// void ShowError(string message, params object[] args) { /* do something */ }
    /// void Foo() {
    ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Specifies a name of a formatted parameter
        /// </summary>
        public string FormatParameterName { get; }

        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }
    }

    /// <summary>
    /// Indicates that he value of a marked element could be equal to one of a set of options.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ValueProviderAttribute : Attribute
    {
        public string Name { get; }

        public ValueProviderAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Indicates that the function argument should be string literal and match one
    /// of the parameters of the caller function. For example, ReSharper annotates
    /// the parameter of <see cref="System.ArgumentNullException"/>.
    /// </summary>
    /// <example>
    /// <code>
    /// void Foo(string param) {
    ///   if (param == null)
    ///     throw new ArgumentNullException("par"); // Warning: Cannot resolve symbol
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Parameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the method is contained in a type that implements
    /// <c>System.ComponentModel.INotifyPropertyChanged</c> interface and this method
    /// is used to notify that some property value changed.
    /// </summary>
    /// <remarks>
    /// The method should be non-static and conform to one of the supported signatures:
    /// <list>
    /// <item><c>NotifyChanged(string)</c></item>
    /// <item><c>NotifyChanged(params string[])</c></item>
    /// <item><c>NotifyChanged{T}(Expression{Func{T}})</c></item>
    /// <item><c>NotifyChanged{T,U}(Expression{Func{T,U}})</c></item>
    /// <item><c>SetProperty{T}(ref T, T, string)</c></item>
    /// </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }

    }

    /// <summary>
    /// Describes dependency between method input and output.
    /// </summary>
    /// <syntax>
    /// <p>Function Definition Table syntax:</p>
    /// <list>
    /// <item>FDT      ::= FDTRow [;FDTRow]*</item>
    /// <item>FDTRow   ::= Input =&gt; Output | Output &lt;= Input</item>
    /// <item>Input    ::= ParameterName: Value [, Input]*</item>
    /// <item>Output   ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
    /// <item>Value    ::= true | false | null | notnull | canbenull</item>
    /// </list>
    /// If Method has single input parameter, it's name could be omitted.<br/>
    /// Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, which is the same)
    /// for method output means that the methos doesn't return normally.<br/>
    /// <c>canbenull</c> annotation is only applicable for output parameters.<br/>
    /// You can use multiple <c>[ContractAnnotation]</c> for each FDT row, or use single attribute
    /// with rows separated by semicolon.<br/>
    /// </syntax>
    /// <examples><list>
    /// <item><code>
    /// [ContractAnnotation("=> halt")]
    /// public void TerminationMethod()
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("halt &lt;= condition: false")]
    /// public void Assert(bool condition, string text) // regular assertion method
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("s:null => true")]
    /// public bool IsNullOrEmpty(string s) // string.IsNullOrEmpty()
    /// </code></item>
    /// <item><code>
    /// // A method that returns null if the parameter is null,
    /// // and not null if the parameter is not null
    /// [ContractAnnotation("null => null; notnull => notnull")]
    /// public object Transform(object data) 
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("=> true, result: notnull; => false, result: null")]
    /// public bool TryParse(string s, out Person result)
    /// </code></item>
    /// </list></examples>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute([NotNull] string contract)
            : this(contract, false)
        {
        }

        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        public string Contract { get; }

        public bool ForceFullStates { get; }
    }

    /// <summary>
    /// Indicates whether the marked element should be localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class LocalizationRequiredAttribute : Attribute
    {
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; }
    }

    /// <summary>
    /// Indicates that the value of the marked type (or its derivatives)
    /// cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    /// should be used instead. However, using '==' or '!=' for comparison
    /// with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// class UsesNoEquality {
    ///   void Test() {
    ///     var ca1 = new NoEquality();
    ///     var ca2 = new NoEquality();
    ///     if (ca1 != null) { // OK
    ///       bool condition = ca1 == ca2; // Warning
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example><code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute { }
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        public Type BaseType { get; }
    }

    /// <summary>
    /// Indicates that the marked symbol is used implicitly (e.g. via reflection, in external library),
    /// so this symbol will not be marked as unused (as well as by other usage inspections).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class UsedImplicitlyAttribute : Attribute
    {
        public UsedImplicitlyAttribute()
            : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
            : this(useKindFlags, ImplicitUseTargetFlags.Default)
        {
        }

        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
            : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        public ImplicitUseKindFlags UseKindFlags { get; }

        public ImplicitUseTargetFlags TargetFlags { get; }
    }

    /// <summary>
    /// Should be used on attributes and causes ReSharper
    /// to not mark symbols marked with such attributes as unused
    /// (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.GenericParameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class MeansImplicitUseAttribute : Attribute
    {
        public MeansImplicitUseAttribute()
            : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
            : this(useKindFlags, ImplicitUseTargetFlags.Default)
        {
        }

        public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
            : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        public MeansImplicitUseAttribute(
            ImplicitUseKindFlags useKindFlags, 
            ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        [UsedImplicitly]
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        [UsedImplicitly]
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Gets value indicating what is meant to be used
    /// </summary>
    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        Default = Itself,

        /// <summary>
        /// Means that the symbol is marked with an attribute which is itself being used
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Means that the symbol is marked with the attribute and the attribute itself
        /// uses all members the symbol has.
        /// </summary>
        [UsedImplicitly] WithMembers = 2,

        /// <summary>
        /// Means that members of the symbol are used implicitly.
        /// </summary>
        [UsedImplicitly] Members = 4,
    }

    [Flags]
    internal enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Gets value indicating that the symbol is used when it is accessed
        /// </summary>
        [UsedImplicitly] Access = 1,

        /// <summary>
        /// Gets value indicating that the symbol is used when it is assigned
        /// </summary>
        [UsedImplicitly] Assign = 2,

        /// <summary>
        /// Means that the symbol is instantiated implicitly (e.g. via reflection)
        /// </summary>
        [UsedImplicitly] InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Combination of all the kinds of use above.
        /// </summary>
        [UsedImplicitly] Default = 1 | 2 | 4
    }

    /// <summary>
    /// Indicates that the marked symbol is part of the public API.
    /// </summary>
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        public PublicAPIAttribute(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }

    /// <summary>
    /// Indicates that the delegate passed as the marked parameter is invoked, or the enumerable
    /// passed as the marked parameter is enumerated, while the method is executing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that a method does not make any observable state changes.
    /// The same as <c>System.Diagnostics.Contracts.PureAttribute</c>
    /// </summary>
    /// <example><code>
    /// [Pure] int Multiply(int x, int y) =&gt; X * Y;
    /// 
    /// void M() {
    ///   Multiply(123, 42); // Waring: Return value of pure method is not used
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class PureAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method can be used as a source template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class SourceTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// Describes a macro for a parameter of a source template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class MacroAttribute : Attribute
    {
        public string Expression { get; set; }

        public int Editable { get; set; }

        public string Target { get; set; }
    }

    [Flags]
    internal enum CollectionAccessType
    {
        /// <summary>
        /// The method does not use or modify the content of the collection
        /// </summary>
        None = 0,

        /// <summary>
        /// The method only reads the content of the collection
        /// </summary>
        Read = 1,

        /// <summary>
        /// The method can change the content of the collection
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// The method can add new elements to the collection
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    /// <summary>
    /// Indicates how the marked method accesses the collection it belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class CollectionAccessAttribute : Attribute
    {
        public CollectionAccessAttribute(CollectionAccessType collectionAccessType)
        {
            CollectionAccessType = collectionAccessType;
        }

        public CollectionAccessType CollectionAccessType { get; }
    }

    [Flags]
    internal enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Indicates that the marked method asserts or ensures some contract.<br/>
    /// If the parameter is displayed in a Watch Window, it is highlighted when the assertion fails.<br/>
    /// Following method invocation is assumed to succeed.
    /// </summary>
    /// <example><code>
    /// [AssertionMethod]
    /// void AssertFileExistsAndOpenOrCreate([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string fileName) {
    ///  if (!File.Exists(fileName)) {
    ///    File.Create(fileName).Close();
    ///    return;
    ///  }
    ///  File.Open(fileName);
    /// }
    /// void M() {
    ///  AssertFileExistsAndOpenOrCreate(null); // highlighted value to watch: null
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class AssertionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates the condition parameter of the assertion method. 
    /// </summary>
    /// <remarks>
    /// The method itself should be marked by <see cref="AssertionMethodAttribute"/> attribute.<br/>
    /// If the parameter is displayed in a Watch Window, it is highlighted when the assertion fails.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Parameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class AssertionConditionAttribute : Attribute
    {
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            ConditionType = conditionType;
        }

        public AssertionConditionType ConditionType { get; }
    }

    /// <summary>
    /// Indicates that the marked method unconditionally terminates control flow execution.
    /// </summary>
    /// <remarks>
    /// For example, it could unconditionally throw exception.<br/>
    /// Use <c>ContractAnnotation</c> with <c>halt</c> flow analysis keyword instead.
    /// </remarks>
    [Obsolete("Use [ContractAnnotation('=> halt')] instead")]
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class TerminatesProgramAttribute : Attribute
    { }

    /// <summary>
    /// Indicates that method is pure LINQ method, with postponed enumeration (like Enumerable.Select,
    /// .Where). This annotation allows inference of [InstantHandle] annotation for parameters
    /// of delegate type by analyzing LINQ method chains.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class LinqTunnelAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that IEnumerable, passed as parameter, is not enumerated.
    /// </summary>
    /// <example><code>
    /// void Foo([NoEnumeration] IEnumerable&lt;int&gt; numbers) {
    ///   Console.WriteLine("Number is last: " + numbers.EndsWith(42));
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Parameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class NoEnumerationAttribute : Attribute
    { }

    /// <summary>
    /// Indicates that the marked parameter is a regular expression pattern.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class RegexPatternAttribute : Attribute
    {
    }

    /// <summary>
    /// XAML attribute. Indicates the type that has <c>ItemsSource</c> property and should be treated
    /// as <c>ItemsControl</c>-derived type, to enable inner items <c>DataContext</c> type resolve.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class XamlItemsControlAttribute : Attribute
    {
    }

    /// <summary>
    /// Prevents the members of the marked element from being reordered by code cleanup.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class NoReorder : Attribute
    {
    }
}
