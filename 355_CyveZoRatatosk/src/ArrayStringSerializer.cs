/*
 * Converts arrays to and from strings by building ArrayStringSerializer<T> for the runtime element
 * type and calling its matching public static ToString or FromString through reflection. Each
 * method here picks the generic overload by its parameter types, creates a custom serializer with
 * its parameterless constructor where one is given, and unwraps TargetInvocationException so
 * callers see the exception thrown inside the generic method. Jagged arrays are written by
 * serializing each row to a string and then serializing that string array; reading into a jagged
 * type splits the parsed result into rows with ArrayHelper.FetchRow.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Handles serialization of  arrays to and from string representations.
    /// </summary>
    public static class ArrayStringSerializer
    {
        public static string ToString(Array array)
        {
            if (array == null)
            {
                // A null array yields "{}" rather than an exception or null.
                return "{}";
            }

            Type elementType;

            try
            {
                elementType = array.GetType().GetElementType();
                if(elementType.IsArray)
                {
                    // the array is an array of arrays -> flatting is needed
                    var arrayTupeDef = typeof(ArrayStringSerializer<>).MakeGenericType(elementType.GetElementType());
                    var methodInfo = arrayTupeDef.GetMethod("ToString", BindingFlags.Static | BindingFlags.Public, null, new[] { elementType }, null);
                    // Example: for an int[][] with two rows, each row goes to
                    // ArrayStringSerializer<int>.ToString(int[]), and the resulting string[]
                    // re-enters this method, which then takes the non-jagged branch with element
                    // type string.
                    return ToString(Enumerable.Range(0, array.GetLength(0)).Select(i => (string)methodInfo.Invoke(null, new[] { array.GetValue(i) })).ToArray());
                }
                else
                {
                    var arrayTypeDef = typeof(ArrayStringSerializer<>).MakeGenericType(elementType);

                    // Only one- and two-dimensional arrays are handled; rank 3 or more is refused
                    // before any overload lookup.
                    if (array.Rank > 2)
                    {
                        throw new ArgumentException(Resources.ArgumentUnhandledDimensionsFail, "array");
                    }

                    // Rank 1 must use MakeArrayType() to get the vector type T[], because
                    // MakeArrayType(1) gives the distinct type T[*] and the lookup would find no
                    // overload; rank 2 gives T[,].
                    Type parameterType = array.Rank == 1 ? elementType.MakeArrayType() : elementType.MakeArrayType(array.Rank);
                    return (string)arrayTypeDef.GetMethod("ToString", BindingFlags.Static | BindingFlags.Public, null, new[] { parameterType }, null).Invoke(null, new object[] { array });
                }

                
            }
            catch (TargetException e)
            {
                // Rethrows the inner exception with its original stack trace instead of the
                // reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            // Not reached once Throw has run, but the compiler cannot tell that Throw never
            // returns and needs a return on this path.
            return null;
        }

        public static string ToString(Array array, Type customSerializationType)
        {
            if (customSerializationType == null)
            {
                return ToString(array);
            }

            try
            {
                Type tupeDef;
                MethodInfo methodInfo;

                tupeDef = typeof(ArrayStringSerializer<>).MakeGenericType(array.GetType().GetElementType());
                // The overload taking T[] is tried first; the one taking Array is the fallback, so
                // a generic method written only for Array still matches.
                methodInfo = tupeDef.GetMethod("ToString", BindingFlags.Static | BindingFlags.Public, null, new[] { array.GetType().GetElementType().MakeArrayType(), customSerializationType }, null);
                if (methodInfo == null)
                {
                    methodInfo = tupeDef.GetMethod("ToString", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(Array), customSerializationType }, null);
                }

                if (methodInfo == null)
                {
                    throw new ArgumentException("Cannot serialize array of this type.");
                }

                // The custom serializer type needs a public parameterless constructor, and a new
                // instance is created on every call.
                object serializer = Activator.CreateInstance(customSerializationType);

                return (string)methodInfo.Invoke(null, new[] { array, serializer });
            }
            catch (TargetException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return null;
        }

        public static Array FromString(string text, Type type)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("text");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            try
            {
                // For an array type such as int[] the generic is built over int, so parsing is
                // driven by the element type, not the array type.
                var arrayTupeDef = typeof(ArrayStringSerializer<>).MakeGenericType(type.IsArray ? type.GetElementType() : type);

                var methodInfo = arrayTupeDef.GetMethod(nameof(FromString), BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string) }, null) ?? throw new InvalidOperationException("Cannot find method FromString");
                Array retVal = (Array)methodInfo.Invoke(null, new object[] { text });

                if(type.IsArray)
                {
                    var elements = retVal.GetLength(0);

                    // FetchRow takes T[,], so on this path the generic FromString has to return a
                    // two-dimensional array; dimension 0 of that result gives the number of rows.
                    var fetchRowMethodInfo = typeof(ArrayHelper).GetMethod(nameof(ArrayHelper.FetchRow), BindingFlags.Static | BindingFlags.Public)?.MakeGenericMethod(type.GetElementType()) ?? throw new InvalidOperationException("Cannot find method FetchRow");

                    // Creates an array whose elements are of the requested array type, giving a
                    // jagged result. Example: type int[] with a parsed 3 x 2 result becomes
                    // int[3][], each row an int[2].
                    var resultArray = Array.CreateInstance(type, elements);
                    for (int i = 0; i < elements; i++)
                    {
                        resultArray.SetValue(fetchRowMethodInfo.Invoke(null, new object[] { retVal, i }), i);
                    }

                    return resultArray;
                }
                else
                {
                    return retVal;
                }
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        public static Array FromString(string text, Type elementType, Type customSerializerType)
        {
            if (customSerializerType == null)
            {
                return FromString(text, elementType);
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("text");
            }

            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }

            // Unlike the two-argument overload, array element types are refused here, so no jagged
            // conversion happens on this path.
            if (elementType.IsArray)
            {
                throw new ArgumentException("Type must not be an array type (nested arrays not supported).", nameof(elementType));
            }

            try
            {
                var arrayTupeDef = typeof(ArrayStringSerializer<>).MakeGenericType(elementType);
                // The generic overload must take exactly a string and the custom serializer type.
                var methodInfo = arrayTupeDef.GetMethod("FromString", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string), customSerializerType }, null);

                object serializer = Activator.CreateInstance(customSerializerType);

                return (Array)methodInfo.Invoke(null, new[] { text, serializer });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }
    }
}
