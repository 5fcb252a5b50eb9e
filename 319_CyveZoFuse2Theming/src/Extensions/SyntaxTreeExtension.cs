/*
 * Works in two directions between C# source and theme values. The first method parses a C# file
 * with Roslyn and collects a field-name and argument-text pair for each field initialized by a
 * one-argument object creation. The second uses reflection to read a type's static fields and
 * write each corner radius, colour or non-blank string value through a caller-supplied format
 * string. The two methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.CodeAnalysis;
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Theming.Extensions
{
    public static class SyntaxTreeExtension
    {
        /// <summary>
        /// Load a CS file and get the identifier and value
        /// </summary>
        /// <param name="path">File path to the CS file</param>
        /// <returns>List of KeyValuePairs of Identifier to value</returns>
        public static List<KeyValuePair<string, string>> LoadCodeAndGetIdentifierAndValue(String path)
        {
            List<KeyValuePair<string, string>> IdentifierAndValues = new List<KeyValuePair<string, string>>();
            // A missing file is not an error: the method returns an empty list.
            if (File.Exists(path))
            {
                String text = String.Empty;
                using (TextReader tr = File.OpenText(path))
                {
                    text = tr.ReadToEnd();
                }
                var tree = CSharpSyntaxTree.ParseText(text);

                // DescendantNodes walks the whole tree, so fields of every class in the file are
                // collected, nested types included, in source order.
                var fieldNodes = tree?.GetRoot()?.DescendantNodes()?.OfType<FieldDeclarationSyntax>();

                if (fieldNodes != null)
                {
                    foreach (var node in fieldNodes)
                    {
                        var fieldDecleration = (FieldDeclarationSyntax)node;
                        if (fieldDecleration != null)
                        {
                            var variables = fieldDecleration.Declaration?.Variables;
                            if (variables != null)
                            {
                                // A declaration such as `static T a = new T("x"), b = new T("y");`
                                // has two declarators, and each becomes its own entry.
                                foreach (var variable in fieldDecleration.Declaration.Variables)
                                {
                                    // Only explicit `new T(...)` initializers qualify; literals,
                                    // method calls and other expressions are skipped.
                                    var creationExpression = variable?.Initializer?.Value as ObjectCreationExpressionSyntax;
                                    if (creationExpression != null)
                                    {
                                        var arguments = creationExpression.ArgumentList?.Arguments;
                                        // Exactly one argument is required, so a constructor
                                        // taking several values, such as four corner radii, adds
                                        // nothing.
                                        if (arguments != null && creationExpression.ArgumentList.Arguments.Count == 1)
                                        {
                                            // Only the first token of the argument is taken. For a
                                            // string literal its ValueText is the content without
                                            // quotes; for `Foo.Bar` it is just `Foo`.
                                            var constParameter = creationExpression.ArgumentList.Arguments[0]?.Expression?.GetFirstToken();
                                            if (constParameter != null)
                                            {
                                                var identifier = variable.Identifier.ValueText;
                                                var constParameterValue = constParameter.Value.ValueText;
                                                // Duplicate field names are not merged; each one is
                                                // added in turn.
                                                IdentifierAndValues.Add(new KeyValuePair<string, string>(identifier, constParameterValue));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return IdentifierAndValues;
        }

        /// <summary>
        /// Create the proper C# string for a Theme file
        /// </summary>
        /// <param name="type">Type of the class to generate Identifier for</param>
        /// <param name="format">The format of the string to create</param>
        public static string UpdateTypeToCSharpString(this Type type, string format)
        {
            var sb = new StringBuilder();
            // Selects static fields that are public or back a static auto-property (private, named
            // "<Name>k__BackingField"). GetValue(null) below reads them as static values.
            var fieldInfos = type?.GetRuntimeFields().Where(x => x.IsStatic && (x.IsPublic || x.Name.EndsWith(">k__BackingField", StringComparison.Ordinal)))?.ToList();
            if (fieldInfos != null)
            {
                for (int i = 0; i < fieldInfos.Count; i++)
                {
                    var field = fieldInfos[i];
                    if (field != null)
                    {
                        // A backing field is written under its property's name.
                        var fieldName = field.Name.Replace("<", string.Empty).Replace(">k__BackingField", string.Empty);
                        // Name is the short CLR type name, such as "String" rather than "string",
                        // and is passed to the format as {0}.
                        var fieldTypeName = field.FieldType?.Name;
                        // A null target works because every selected field is static.
                        var fieldValue = field.GetValue(null);
                        // Placeholders differ by case: the field name is always {1}, and the
                        // payload is either four corner values {2}-{5} in TopLeft, TopRight,
                        // BottomRight, BottomLeft order, a hex colour {2}, or the string {2}.
                        if (fieldValue is CyveZoCornerRadius cornerRadius)
                        {
                            sb.AppendLine(string.Format(format, fieldTypeName, fieldName, cornerRadius.TopLeft, cornerRadius.TopRight, cornerRadius.BottomRight, cornerRadius.BottomLeft));
                            // Each emitted entry is followed by an empty line, which separates
                            // entries in the output.
                            sb.AppendLine();
                        }
                        else if (fieldValue is CyveZoColor color)
                        {
                            sb.AppendLine(string.Format(format, fieldTypeName, fieldName, color.Hex));
                            sb.AppendLine();
                        }
                        else if (fieldValue is string value)
                        {
                            // A null, empty or whitespace string writes nothing. Values of any
                            // type other than the three handled here are also skipped.
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                sb.AppendLine(string.Format(format, fieldTypeName, fieldName, fieldValue));
                                sb.AppendLine();
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }
    }
}
