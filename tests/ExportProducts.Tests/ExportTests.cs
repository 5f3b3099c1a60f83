/*
 * Integration tests that seed the MariaDB tables named by the DBConnection connection string, run
 * Form1 in a real message loop and check what it leaves behind. Sql and Article write the fixture
 * rows, and RunForm drives the form and reports any message box. Each test sets the current
 * directory first because Helmac.txt is read and written there.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MySqlConnector;
using Xunit;

namespace ExportProducts.Tests
{
    public class ExportTests
    {
        static void Sql(string sql, params object[] values)
        {
            using (MySqlConnection cn = new MySqlConnection(
                ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, cn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // One row of corres_des: des_coresp, position, chp_des, chp_des_longue, prix_carte, chp_fam,
        // chp_ss_fam, chp_tare, tva1, code_ean, chp_balance, chp_cat, deleted.
        static void Article(params object[] values)
        {
            // There are thirteen parameters for the thirteen columns in table order, so every
            // Article call must pass all of them, nulls included.
            Sql("INSERT INTO corres_des VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", values);
        }

        // Runs the program's form as Program does, closes the first message box that opens and
        // returns its title, or null when none opened.
        static string RunForm()
        {
            string title = null;
            // Application.Run returns only once Form1 closes, so a test that sees no box relies on
            // the form closing itself. The timer polls every 100 ms on the UI thread for any other
            // open form.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (!(f is Form1)) { title = f.Text; timer.Stop(); f.Close(); return; }
            };
            timer.Start();
            Application.Run(new Form1());
            timer.Dispose();
            return title;
        }

        [Fact]
        public void Form_load_exports_the_weighed_articles_to_Helmac_txt()
        {
            Sql("DELETE FROM corres_des; DELETE FROM tbl_famille");
            Sql("INSERT INTO tbl_famille VALUES (1, 'Boucherie'), (2, 'Fromagerie')");
            // Of these five rows only Comte and Entrecote are expected in the file: Menu has
            // category 3, Ancien is marked deleted and Pain has balance 0.
            Article(5, "10", "Entrecote", "Entrecote de boeuf\nmaturee", 24.995m, 1, 10, 15, "5", "2000000000015", 1, 1, 0);
            Article(7, "9", "Comte", "Comte 18 mois", 18.5m, 2, null, 0, "1", "", 1, 1, 0);
            Article(8, "1", "Menu", "Menu du jour", 9m, 1, null, 0, "1", "", 1, 3, 0);
            Article(9, "2", "Ancien", "Article supprime", 3m, 1, null, 0, "1", "", 1, 1, 1);
            Article(6, "4", "Pain", "Pain a la piece", 1m, 1, null, 0, "1", "", 0, 1, 0);

            string dir = Path.Combine(Path.GetTempPath(), "ExportProducts.Tests");
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            // The stale content shows that the export replaces the file rather than appending to
            // it.
            File.WriteAllText("Helmac.txt", "old content");

            Assert.Null(RunForm());

            byte[] bytes = File.ReadAllBytes("Helmac.txt");
            // 0xEF would be the first byte of a UTF-8 byte order mark.
            Assert.NotEqual(0xEF, bytes[0]);
            // Records come out in position order, 9 before 10. Entrecote's price of 24.995 becomes
            // 002500, and its long name is cut to 20 characters.
            Assert.Equal(new[]
            {
                "0009Comte               Comte 18 mois       P00185002000000000710000000000000",
                "0010Entrecote           Entrecote de boeuf mP00250001001500000552000000000015",
            }, Encoding.UTF8.GetString(bytes).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void A_failed_export_is_reported_in_a_message_box()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ExportProducts.Tests.Locked");
            // A directory named Helmac.txt makes writing the file fail, and that failure must show
            // up as the error box rather than escape as an exception.
            Directory.CreateDirectory(Path.Combine(dir, "Helmac.txt"));
            Environment.CurrentDirectory = dir;

            Assert.Equal("Export Helmac - erreur", RunForm());
        }
    }
}
