using System;
using CyveZo.Ratatosk;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class ClrTypeSqlTypeConverterTests
    {
        [Fact]
        public void ConvertsClrTypesToSqlTypesAndBack()
        {
            Assert.Equal("UniqueIdentifier", ClrTypeSqlTypeConverter.Clr2SqlType(typeof(Guid), "Id"));
            Assert.Equal("NVarChar(256)", ClrTypeSqlTypeConverter.Clr2SqlType(typeof(string), "Name"));
            Assert.Equal(typeof(string), ClrTypeSqlTypeConverter.SqlType2Clr("nvarchar(max)"));
            Assert.Equal(typeof(float), ClrTypeSqlTypeConverter.SqlType2Clr("Float"));
        }

        [Fact]
        public void LongTextFieldsGetMaxLengthExceptInExcludedTables()
        {
            Assert.Equal("NVarChar(Max)", ClrTypeSqlTypeConverter.Clr2SqlType(typeof(string), "Value"));
            Assert.Equal("NVarChar(Max)", ClrTypeSqlTypeConverter.Clr2SqlType(typeof(string), "Value", "RatatoskLayout"));
            Assert.Equal("NVarChar(256)", ClrTypeSqlTypeConverter.Clr2SqlType(typeof(string), "Value", "RatatoskTableValueCoordinatorMapping"));
        }

        [Fact]
        public void UnknownTypesFail()
        {
            Assert.Throws<ConfigurationException>(() => ClrTypeSqlTypeConverter.SqlType2Clr("Money"));
            Assert.Throws<InvalidOperationException>(() => ClrTypeSqlTypeConverter.Clr2SqlType(typeof(decimal), "Price"));
        }
    }
}
