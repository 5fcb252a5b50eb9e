using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyveZo.XPlatform.Json
{
    /// <summary>
    /// System.Text.Json's counterpart of <see cref="ObservableCollectionInheritedConcreteTypeJsonConverter{TInterface, TConcrete, TCollection}"/>:
    /// reads a collection of <typeparamref name="TInterface"/> items as <typeparamref name="TConcrete"/> objects, and writes
    /// the items as <typeparamref name="TInterface"/> values.
    /// </summary>
    /// <typeparam name="TInterface">Item type the collection holds</typeparam>
    /// <typeparam name="TConcrete">Type each item is read as</typeparam>
    public class ObservableCollectionConcreteTypeSystemTextJsonConverter<TInterface, TConcrete> : JsonConverter<ObservableCollection<TInterface>>
        where TConcrete : TInterface
    {
        public override ObservableCollection<TInterface> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return new ObservableCollection<TInterface>(JsonSerializer.Deserialize<List<TConcrete>>(ref reader, options).Cast<TInterface>());
        }

        public override void Write(Utf8JsonWriter writer, ObservableCollection<TInterface> value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize<IEnumerable<TInterface>>(writer, value, options);
        }
    }
}
