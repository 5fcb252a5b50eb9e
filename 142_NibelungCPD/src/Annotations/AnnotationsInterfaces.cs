using System;

namespace Nibelung.CPD.Annotations
{
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    internal enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default specification of using the entity. Includes <see cref="Access"/>, <see cref="Assign"/> and <see cref="InstantiatedWithFixedConstructorSignature"/>.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates implicit assignment to a member.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>Specifies what is considered to be used implicitly.</summary>
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    internal enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    internal enum CollectionAccessType
    {
        None = 0x00,

        Read = 0x01,

        ModifyExistingContent = 0x02,

        UpdatedContent = 0x06
    }

    [System.CodeDom.Compiler.GeneratedCode("ReSharper", "Annotations")]
    internal enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }
}
