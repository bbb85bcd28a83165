/*
 * Exercises the shared helpers one at a time: string, date, char, byte and stream extensions;
 * list-to-table conversion; validators; property paths; SQL search patterns; XML serialization;
 * string-valued enums; messages; a JSON file repository; password decoding; table definitions; and
 * VIN parameters. Fuel, Row and Car are fixtures shaped for these cases. Fuel has one member
 * without a StringValue, Row has only private fields behind read-only properties, and Car refers
 * to another Car and has a collection hidden from XML. Each test builds its own inputs, and only
 * the JSON test writes a file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Infrastructure.Core.Database;
using Infrastructure.Core.Extension;
using Infrastructure.Core.FileSystem;
using Infrastructure.Core.Helpers;
using Infrastructure.Core.SharedDomain;
using Infrastructure.Core.SharedDomain.StringEnum;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public enum Fuel
    {
        [StringValue("D")] Diesel,
        [StringValue("G")] Gasoline,
        /// <summary>
        /// Electric has no StringValue, so it shows GetStringValue returning null.
        /// </summary>
        Electric
    }

    public class Row
    {
        /// <summary>
        /// Row has no setters, so the table-to-list conversion must reach these private fields for
        /// Id and Name to come out filled.
        /// </summary>
        private int myId;
        private string myName;

        public int Id { get { return myId; } }
        public string Name { get { return myName; } }
    }

    public class Car
    {
        public string Plate { get; set; }
        public Car Trailer { get; set; }
        /// <summary>
        /// XmlIgnore keeps Tags out of the serialized form that the XML test compares against.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IList<string> Tags { get; set; }
    }

    public class HelpersTests
    {
        [Fact]
        public void StringExtensions()
        {
            Assert.True("Camión rojo".ContainsIgnoringDiacriticsAndCaseSensitive("CAMION"));
            // Runs of spaces collapse to one while the single outer spaces stay: "  a   b  "
            // becomes " a b ".
            Assert.Equal(" a b ", "  a   b  ".RemoveSpaces());
            // The empty pieces left by doubled and outer spaces are dropped.
            Assert.Equal(new[] { "a", "b" }, " a  b ".SplitWithoutSpaces());
            Assert.Equal("report.pdf", "report".ToFileName("pdf"));
            Assert.True("123".IsInt());
            Assert.False("12a".IsInt());
        }

        [Fact]
        public void CompactDatesParseToUtcAndOthersGiveTheNullDate()
        {
            // test.sh runs the tests in a time zone ahead of UTC, where local midnight is the day before in UTC.
            Assert.Equal(new DateTime(2024, 1, 31, 0, 0, 0, DateTimeKind.Utc), "20240131".ToDateFromStringIso8601Format());
            // Kind is checked on its own because DateTime equality ignores Kind.
            Assert.Equal(DateTimeKind.Utc, "20240131".ToDateFromStringIso8601Format().Value.Kind);
            // Only the compact eight-digit form parses; the dashed form and the empty string both
            // give null.
            Assert.Null("2024-01-31".ToDateFromStringIso8601Format());
            Assert.Null("".ToDateFromStringIso8601Format());
        }

        [Fact]
        public void DatesAreWrittenInIso8601AndSqlForms()
        {
            var date = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc);

            Assert.Equal("2024-03-05T14:07:09Z", date.ToIso8601DateTimeFormat());
            Assert.Equal("2024-03-05", date.ToIso8601DateFormat());
            Assert.Equal("20240305 14:07:09", date.ToSqlStringFormat());
            // DateTime.MinValue is treated as no date and is written as an empty string.
            Assert.Equal(string.Empty, DateTime.MinValue.ToIso8601DateTimeFormat());
            Assert.Equal(DateTimeKind.Utc, new DateTime(2024, 1, 1).WithUtcKind().Kind);
            // The es-ES culture reads the day before the month.
            Assert.Equal(new DateTime(2024, 1, 31), DateTimeHelper.ConvertToDateTime("31/01/2024", "es-ES"));
        }

        [Fact]
        public void CharByteAndStreamExtensions()
        {
            var chars = "xxxxx".ToCharArray();
            // With the data shorter than the array, the "And" form pads the rest with blanks while
            // the "Or" form leaves the rest untouched: "ab   " against "abxxx".
            chars.FillWithDataAndBlank("ab");
            Assert.Equal("ab   ", new string(chars));
            chars = "xxxxx".ToCharArray();
            chars.FillWithDataOrBlank("ab");
            Assert.Equal("abxxx", new string(chars));
            // The bytes are converted in two's complement: -1 maps to 255 and back, and 1 stays 1.
            Assert.Equal(new byte[] { 255, 1 }, new sbyte[] { -1, 1 }.ConvertToUnsigned());
            Assert.Equal(new sbyte[] { -1, 1 }, new byte[] { 255, 1 }.ConvertToSigned());
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("text"));
            // The position is left at the end, yet the whole text comes back, so ConvertToString
            // reads from the start of the stream.
            stream.Position = 4;
            Assert.Equal("text", stream.ConvertToString());
        }

        [Fact]
        public void CollectionHelperConvertsBetweenListsAndTables()
        {
            // Column names match without regard to case, so "plate" picks Plate. Tags is named
            // too, but the result still has just one column.
            var table = new List<Car> { new Car { Plate = "1234ABC" } }.ConvertIListToDataTable("plate", "Tags");

            Assert.Equal(new[] { "Plate" }, new[] { table.Columns[0].ColumnName });
            Assert.Equal(1, table.Columns.Count);
            Assert.Equal("1234ABC", table.Rows[0]["Plate"]);

            var rows = new DataTable();
            rows.Columns.Add("Id", typeof(int));
            rows.Columns.Add("Name", typeof(string));
            rows.Rows.Add(7, "seven");
            var item = Assert.Single(CollectionHelper.ConvertTo<Row>(rows));
            Assert.Equal(7, item.Id);
            Assert.Equal("seven", item.Name);
            // A null table gives null rather than an empty list.
            Assert.Null(CollectionHelper.ConvertTo<Row>((DataTable)null));
            Assert.Equal(2, CollectionHelper.GetCollections(new Car { Plate = "x", Tags = new List<string>() }).Count);
        }

        [Fact]
        public void Validators()
        {
            // Only a whole input that is a single address passes. An address inside a sentence,
            // one without an at sign, one with a caret in the local part, and null all give false.
            Assert.True(EmailValidator.IsValid("ana@example.com"));
            Assert.False(EmailValidator.IsValid("ana.example.com"));
            Assert.False(EmailValidator.IsValid("write to ana@example.com today"));
            Assert.False(EmailValidator.IsValid("ana^b@example.com"));
            Assert.False(EmailValidator.IsValid(null));
            // Only digits pass; a dash makes the number invalid.
            Assert.True(PhoneValidator.IsValid("600123123"));
            Assert.False(PhoneValidator.IsValid("600-123"));
        }

        [Fact]
        public void PropertiesAreFoundAlongAPathAndCopied()
        {
            var car = new Car { Plate = "A", Trailer = new Car { Plate = "B" } };

            // A dotted path walks through nested properties. A null link along the way gives null,
            // while an unknown name throws with the full path as PropertyName.
            Assert.Equal("B", PropertiesHelper.FindPropertyValue("Trailer.Plate", car));
            Assert.Null(PropertiesHelper.FindPropertyValue("Trailer.Trailer.Plate", car));
            Assert.Equal("Trailer.Wheels", Assert.Throws<PropertyNotFoundException>(() => PropertiesHelper.FindPropertyValue("Trailer.Wheels", car)).PropertyName);
            PropertiesHelper.SetPropertyValue("Plate", car, "C");
            var copy = new Car();
            // Values are copied shallowly, so the copy shares the same trailer object.
            PropertiesHelper.ClonePropertiesFrom(car, copy);
            Assert.Equal("C", copy.Plate);
            Assert.Same(car.Trailer, copy.Trailer);
        }

        [Fact]
        public void SearchFiltersMatchAnyAccentOfEachVowel()
        {
            // Each vowel becomes a bracket class of its accented and upper-case forms, and the
            // space becomes %, so the pattern matches any accents and anything between the two
            // words. Null gives an empty pattern.
            Assert.Equal("J[oóòöôOÓÒÖÔ]s[eéèëêEÉÈËÊ]%L[uúùüûUÚÙÜÛ]", RepositorySqlHelper.ReplaceVocalsWithVocalsPattern("José Lu"));
            Assert.Equal(string.Empty, RepositorySqlHelper.ReplaceVocalsWithVocalsPattern(null));
        }

        [Fact]
        public void XmlSerializationOmitsDeclarationAndNamespaces()
        {
            // No declaration or namespace attributes are written, and the null Trailer and the
            // ignored Tags are left out. A null object serializes to an empty string.
            Assert.Equal("<Car><Plate>A</Plate></Car>", new Car { Plate = "A" }.Serialize());
            Assert.Equal(string.Empty, ((Car)null).Serialize());
        }

        [Fact]
        public void StringEnumsMapBothWays()
        {
            Assert.Equal("G", Fuel.Gasoline.GetStringValue());
            Assert.Null(Fuel.Electric.GetStringValue());
            // The lookup runs the reverse way, from attribute text to member, and unknown text
            // throws ArgumentOutOfRangeException.
            Assert.Equal(Fuel.Diesel, typeof(Fuel).GetEnumValue("D"));
            Assert.Throws<ArgumentOutOfRangeException>(() => typeof(Fuel).GetEnumValue("X"));
        }

        [Fact]
        public void MessagesDropOneTrailingFullStop()
        {
            // Exactly one trailing full stop is removed: "Saved." becomes "Saved" and "Wait.."
            // becomes "Wait.". Null text throws.
            Assert.Equal("Saved", new Message(1, SeverityLevel.Information, "Saved.").Text);
            Assert.Equal("Wait.", new Message(2, SeverityLevel.Warning, "Wait..").Text);
            Assert.Throws<ArgumentNullException>(() => new Message(3, SeverityLevel.Error, null));
        }

        [Fact]
        public void JsonFileRepositoryReadsListsAndToleratesMissingFiles()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, @"[{ ""Plate"": ""A"" }, { ""Plate"": ""B"" }]");

            // GetAll gives typed items, Get gives items read by property name, and TryGetAll on a
            // file that is not there gives an empty list instead of throwing.
            Assert.Equal("B", new JsonFileRepository(file).GetAll<Car>()[1].Plate);
            Assert.Equal("A", (string)new JsonFileRepository(file).Get()[0].Plate);
            Assert.Empty(new JsonFileRepository(file + ".missing").TryGetAll<Car>());
            File.Delete(file);
        }

        [Fact]
        public void PasswordsAreDecodedWithTheUserAsSalt()
        {
            // The test-side encoder and PasswordDecode must agree for the same salt. The
            // connection data decodes its stored password with the user name as salt when building
            // the string.
            Assert.Equal("s3cret42", PasswordDecode.Decode(PasswordEncoding.Encode("s3cret42", "sa"), "sa"));
            Assert.Equal("Data Source=db1;Initial Catalog=Shop;User Id=app;Password=pa55word;",
                new EnterpriseConnectionData("Shop", "app", PasswordEncoding.Encode("pa55word", "app"), "db1").ConnectionString());
        }

        [Fact]
        public void TablesAreEqualByTypeAndNames()
        {
            Assert.Equal("dbo.Orders", new TableDefinition("dbo", "Orders").ToString());
            // ToString joins schema and name with a dot. Equality and hash code use both parts, so
            // tables that differ only in schema are not equal.
            Assert.Equal(new TableDefinition("dbo", "Orders"), new TableDefinition("dbo", "Orders"));
            Assert.Equal(new TableDefinition("dbo", "Orders").GetHashCode(), new TableDefinition("dbo", "Orders").GetHashCode());
            Assert.NotEqual(new TableDefinition("gen", "Orders"), new TableDefinition("dbo", "Orders"));
        }

        [Fact]
        public void VinsAreFixedLengthAnsiParameters()
        {
            // ForVin gives a fixed-length ANSI parameter whose length, 17, matches the sample VIN.
            var vin = SqlParameterHelper.ForVin("WVWZZZ1JZXW000001");

            Assert.True(vin.IsFixedLength && vin.IsAnsi);
            Assert.Equal(17, vin.Length);
        }
    }
}
