/*
 * Tests two library helpers without a server: reading a text file's version and loading the
 * shipped data-container schema.
 */
using System;
using System.Data;
using System.IO;
using PelsaRa;
using Xunit;

namespace PelsaRa.Tests
{
    public class LocalFileTests
    {
        [Fact]
        public void GetTextFileIDIsTheTrimmedFirstLine()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "  2026-12-01 \nМолоко;89.90\n");
            // Only the first line is used, with surrounding spaces trimmed.
            Assert.Equal("2026-12-01", new Synchronizer(str => { }).GetTextFileID(path));
            File.Delete(path);
        }

        [Fact]
        public void DSReadingSchemaLoadsTheShippedSchemaOrReturnsFalse()
        {
            CIOProcessorMobile io = new CIOProcessorMobile();
            DataSet ds = new DataSet();
            Assert.True(io.DSReadingSchema(ref ds, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "DataContainer.xsd")));
            // The schema defines the tables in this order.
            Assert.Equal(new[] { "NewInvoices", "NewCustomers", "IDs" }, new[] { ds.Tables[0].TableName, ds.Tables[1].TableName, ds.Tables[2].TableName });
            Assert.Equal(typeof(byte[]), ds.Tables["NewInvoices"].Columns["fileContent"].DataType);

            DataSet empty = new DataSet();
            // A missing schema file gives false instead of an exception.
            Assert.False(io.DSReadingSchema(ref empty, "no such.xsd"));
        }
    }
}
