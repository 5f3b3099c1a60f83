/*
 * Unit tests for Form1.GenererContenu, which turns a table of articles into fixed-width
 * 77-character records and groups article labels by padded position. Table builds rows against the
 * names in Columns, and Field isolates one column so its slice of the record can be read back.
 * Each theory gives a column, a value, the slice's offset and the text expected there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace ExportProducts.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Table fills rows by position, so the object arrays in the tests follow this order.
        /// </summary>
        static readonly string[] Columns = { "id", "position", "designation_courte", "designation_longue",
            "prix1", "id_famille", "chp_tare", "tva_sur_place", "code_barre", "balance", "nom_famille", "nom_ss_famille" };

        static DataTable Table(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in Columns) dt.Columns.Add(c, typeof(object));
            foreach (object[] row in rows) dt.Rows.Add(row);
            return dt;
        }

        // The record of one article whose column is set to value, every other column missing.
        static string Field(string column, object value, int start, int length)
        {
            object[] row = new object[Columns.Length];
            row[Array.IndexOf(Columns, column)] = value;
            Dictionary<string, List<string>> parPosition;
            // With one row the result is one record plus its line break; the break is stripped
            // before the 77-character width is checked.
            string record = Form1.GenererContenu(Table(row), out parPosition).TrimEnd('\r', '\n');
            Assert.Equal(77, record.Length);
            return record.Substring(start, length);
        }

        [Fact]
        public void Articles_are_grouped_by_padded_position_for_the_warning()
        {
            Dictionary<string, List<string>> parPosition;
            Form1.GenererContenu(Table(
                new object[] { 1, "12", "Comte", null, null, null, null, null, null, 1, "Fromagerie", "Pate pressee" },
                new object[] { 2, "0012", "Brie", null, null, null, null, null, null, 1, null, null },
                new object[] { 3, "1a2", "Tomme", null, null, null, null, null, null, 1, "Fromagerie", " " },
                new object[] { 4, "7", "Jambon", null, null, null, null, null, null, 1, "Charcuterie", null }), out parPosition);

            // Keys keep first-seen order. "12", "0012" and "1a2" all land on 0012 because only the
            // digits are kept and padded to four.
            Assert.Equal(new[] { "0012", "0007" }, parPosition.Keys);
            // A missing family gives "famille inconnue", and a blank sub-family is left off the
            // label.
            Assert.Equal(new[]
            {
                "Comte (id 1) - Fromagerie / Pate pressee",
                "Brie (id 2) - famille inconnue",
                "Tomme (id 3) - Fromagerie",
            }, parPosition["0012"]);
        }

        [Theory]
        [InlineData("designation_courte", "Entrecote de boeuf maturee", 4, "Entrecote de boeuf m")]
        [InlineData("designation_longue", "a\r\nb", 24, "a  b                ")]
        [InlineData("designation_courte", null, 4, "                    ")]
        public void Text_is_cut_padded_and_kept_on_one_line(string column, string value, int start, string expected)
        {
            // Each line-break character becomes a space, so "a\r\nb" keeps both letters. Text is
            // cut or space-padded to 20 characters, and null gives blanks.
            Assert.Equal(expected, Field(column, value, start, expected.Length));
        }

        [Theory]
        [InlineData("12.345", "001235")]
        [InlineData("2,5", "000250")]
        [InlineData("-1", "000000")]
        [InlineData("10000", "999999")]
        [InlineData("abc", "000000")]
        [InlineData(null, "000000")]
        public void Price_is_written_in_rounded_clamped_centimes(string value, string expected)
        {
            // A dot or a comma is read as the decimal sign, and the value is taken in centimes and
            // rounded, so 12.345 becomes 1235. Negative or unreadable values give zero, and
            // anything beyond six digits clamps to 999999.
            Assert.Equal(expected, Field("prix1", value, 45, 6));
        }

        [Theory]
        [InlineData("id_famille", "2,5", 51, "03")]
        [InlineData("id_famille", "123", 51, "23")]
        [InlineData("chp_tare", "-4", 53, "0000")]
        [InlineData("chp_tare", "abc", 53, "0000")]
        [InlineData("id", "12-3", 57, "000123")]
        [InlineData("code_barre", "12345678901234", 64, "2345678901234")]
        [InlineData("code_barre", null, 64, "0000000000000")]
        public void Numbers_keep_their_rightmost_digits_padded_with_zeros(string column, string value, int start, string expected)
        {
            // Only the rightmost digits fit, so 123 gives 23 and a 14-digit barcode loses its
            // first digit. The id "12-3" keeps its digits as 000123, a family of 2,5 rounds to 03,
            // and a negative or unreadable tare is zero.
            Assert.Equal(expected, Field(column, value, start, expected.Length));
        }

        [Theory]
        [InlineData("balance", "1", 44, "P")]
        [InlineData("balance", "0", 44, "C")]
        [InlineData("balance", null, 44, "C")]
        [InlineData("tva_sur_place", "10", 63, "1")]
        [InlineData("tva_sur_place", "x", 63, "0")]
        [InlineData("tva_sur_place", " ", 63, "0")]
        public void Plu_type_and_tva_take_one_character(string column, string value, int start, string expected)
        {
            // Balance 1 marks a weighed article P and anything else C, while the TVA slot takes a
            // leading digit or else 0.
            Assert.Equal(expected, Field(column, value, start, 1));
        }
    }
}
