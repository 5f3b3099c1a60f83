/*
 * On load, the form reads weighed, non-deleted items from the database, turns each row into one
 * fixed-width line, writes all lines to Helmac.txt, then closes. GenererContenu builds the text
 * and, in the same pass, groups item descriptions by padded position, and SignalerDoublons then
 * uses those groups to warn when several items share a position. The Fixed helpers each trim, pad
 * or clamp one field to its width, turning null or unparsable values into zeros or spaces. Any
 * exception from the query, the writing or the warning ends in an error box instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZalnefenDBConnection;

namespace ExportProducts
{
    public class Form1 : Form
    {
        DBConnection objDB = new DBConnection();
        string HelmacFileName = "Helmac.txt";

        public Form1()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(735, 497);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The export runs synchronously inside Load; closing the main form then ends
            // Application.Run, so the program exits.
            ExportProducts();
            Close();
        }

        static string FixedAlpha(object v, int len)
        {
            // Null and DBNull both become empty text, so the zone is all spaces.
            string s = (v == null || v == DBNull.Value) ? string.Empty : v.ToString();
            // le format fixe est sur une seule ligne : les retours à la ligne
            // doivent être remplacés par des espaces pour ne pas dérégler les zones
            s = s.Replace('\r', ' ').Replace('\n', ' ');
            // Longer text keeps its start: a 25-character name keeps its first 20 characters.
            if (s.Length > len) s = s.Substring(0, len);
            return s.PadRight(len, ' ');
        }

        static string FixedUInt(object v, int len)
        {
            long n = 0;
            if (v != null && v != DBNull.Value)
            {
                // The comma is swapped so "12,6" parses as 12.6 under the invariant culture; it
                // then rounds half away from zero to 13, and negatives clamp to 0.
                string t = v.ToString().Trim().Replace(',', '.');
                decimal d;
                long l;
                if (decimal.TryParse(t, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    n = (long)Math.Round(Math.Max(0, d), MidpointRounding.AwayFromZero);
                else if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                    n = Math.Max(0, l);
            }
            string s = n.ToString(CultureInfo.InvariantCulture);
            // Too many digits keep the lowest ones: 123 with a width of 2 becomes "23".
            if (s.Length > len) s = s.Substring(s.Length - len, len);
            return s.PadLeft(len, '0');
        }

        static string FixedDigitStr(object v, int len)
        {
            if (v == null || v == DBNull.Value) return new string('0', len);
            // Only ASCII digits are kept, so "12-A3" gives "123", then "0123" for a width of 4;
            // longer values keep their rightmost digits.
            string d = new string(v.ToString().Trim().Where(c => c >= '0' && c <= '9').ToArray());
            if (d.Length > len) d = d.Substring(d.Length - len, len);
            return d.PadLeft(len, '0');
        }

        static string FixedPriceCentimes(object v, int len)
        {
            if (v == null || v == DBNull.Value) return new string('0', len);
            decimal d;
            if (!decimal.TryParse(v.ToString().Trim().Replace(',', '.'),
                NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                return new string('0', len);
            // Converts to cents: "3,455" becomes 3.455, then 345.5, which rounds to 346 and is
            // written as "000346" for a width of 6.
            long n = (long)Math.Round(d * 100, MidpointRounding.AwayFromZero);
            if (n < 0) n = 0;
            // Amounts above the width are clamped to all nines, for example 999999, instead of
            // being cut.
            long max = (long)Math.Pow(10, len) - 1;
            if (n > max) n = max;
            return n.ToString(CultureInfo.InvariantCulture).PadLeft(len, '0');
        }

        static char PluType(object v)
        {
            if (v == null || v == DBNull.Value) return 'C';
            // Only "1" gives 'P'; anything else, null included, gives 'C'.
            return (v.ToString().Trim() == "1") ? 'P' : 'C';
        }

        static string FixedTva(object v)
        {
            if (v == null || v == DBNull.Value) return "0";
            string t = v.ToString().Trim();
            if (t.Length == 0) return "0";
            char c = t[0];
            // Only the first character counts: "20" gives "2", and a value starting with a
            // non-digit gives "0".
            return char.IsDigit(c) ? c.ToString() : "0";
        }

        private void ExportProducts()
        {
            try
            {
                // Left joins keep items that have no family or sub-family, and the numeric sort on
                // position makes the lines follow position order, with id breaking ties.
                DataTable myDataTable = objDB.getDataTable(
                    @"SELECT corres_des.des_coresp as id,
                    corres_des.position as position,
                    REPLACE(corres_des.chp_des, '\n',' ') as designation_courte,
                    REPLACE(corres_des.chp_des_longue, '\n',' ') as designation_longue,
                    corres_des.prix_carte as prix1,
                    corres_des.chp_fam as id_famille,
                    corres_des.chp_tare as chp_tare,
                    tva1 as tva_sur_place,
                    corres_des.code_ean as code_barre,
                    corres_des.chp_balance as balance,
                    tbl_famille.des as nom_famille,
                    tbl_ss_famille.des as nom_ss_famille
                    from corres_des
                    left join tbl_famille on tbl_famille.num_fam = corres_des.chp_fam
                    left join tbl_ss_famille on tbl_ss_famille.num_ss_fam = corres_des.chp_ss_fam
                    Where corres_des.chp_cat<>3 and corres_des.deleted=0 and corres_des.chp_balance=1
                    Order by CAST(corres_des.position AS UNSIGNED), corres_des.des_coresp");

                Dictionary<string, List<string>> parPosition;
                string content = GenererContenu(myDataTable, out parPosition);
                if (File.Exists(HelmacFileName))
                    File.Delete(HelmacFileName);
                // UTF-8 without a byte-order mark; the zone widths are counted in .NET characters,
                // not bytes.
                File.WriteAllText(HelmacFileName, content, new UTF8Encoding(false));

                // Duplicates are reported only after the file is written, so the warning never
                // prevents the export.
                SignalerDoublons(parPosition);
            }
            catch (Exception ex)
            {
                // Sans fichier à jour, la balance garderait ses anciens articles : on le dit.
                MessageBox.Show("L'export n'a pas pu être fait :" + Environment.NewLine + ex.Message,
                    "Export Helmac - erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Construit le contenu du fichier et renvoie les articles groupés par position.
        internal static string GenererContenu(DataTable dt, out Dictionary<string, List<string>> parPosition)
        {
            StringBuilder sb = new StringBuilder();
            parPosition = new Dictionary<string, List<string>>();
            foreach (DataRow row in dt.Rows)
            {
                // The position is normalized exactly as in the file, so " 12" and "0012" share the
                // key "0012".
                string position = FixedDigitStr(row["position"], 4);
                List<string> articles;
                if (!parPosition.TryGetValue(position, out articles))
                    parPosition[position] = articles = new List<string>();
                // Label used only in the warning, such as "Fruits / Pommes"; a missing family name
                // gives "famille inconnue".
                string famille = Texte(row["nom_famille"], "famille inconnue");
                string ssFamille = Texte(row["nom_ss_famille"]);
                if (ssFamille.Length > 0) famille += " / " + ssFamille;
                articles.Add(string.Format("{0} (id {1}) - {2}",
                    Texte(row["designation_courte"]), Texte(row["id"]), famille));

                // Each line is 4+20+20+1+6+2+4+6+1+13 = 77 characters, followed by
                // Environment.NewLine.
                sb.Append(position);
                sb.Append(FixedAlpha(row["designation_courte"], 20));
                sb.Append(FixedAlpha(row["designation_longue"], 20));
                sb.Append(PluType(row["balance"]));
                sb.Append(FixedPriceCentimes(row["prix1"], 6));
                sb.Append(FixedUInt(row["id_famille"], 2));
                sb.Append(FixedUInt(row["chp_tare"], 4));
                sb.Append(FixedDigitStr(row["id"], 6));
                sb.Append(FixedTva(row["tva_sur_place"]));
                sb.Append(FixedDigitStr(row["code_barre"], 13));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        // Sur la balance, deux articles avec la même position partagent le même
        // numéro de PLU : on le prévient.
        static void SignalerDoublons(Dictionary<string, List<string>> parPosition)
        {
            // Keys are zero-padded digits of equal length, so this ordering lists positions
            // numerically.
            List<KeyValuePair<string, List<string>>> doublons = parPosition
                .Where(p => p.Value.Count > 1)
                .OrderBy(p => p.Key)
                .ToList();
            if (doublons.Count == 0) return;

            StringBuilder msg = new StringBuilder();
            // The first sentence is worded in the singular for one position and in the plural
            // otherwise.
            msg.AppendLine(doublons.Count == 1
                ? "Attention : une position est utilisée par plusieurs articles au poids."
                : "Attention : " + doublons.Count + " positions sont utilisées par plusieurs articles au poids.");
            msg.AppendLine("Sur la balance, ces articles auront le même numéro de PLU.");
            foreach (KeyValuePair<string, List<string>> doublon in doublons)
            {
                msg.AppendLine();
                msg.AppendLine("Position " + doublon.Key + " :");
                foreach (string article in doublon.Value)
                    msg.AppendLine("   - " + article);
            }
            MessageBox.Show(msg.ToString(), "Export Helmac - positions en double",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        static string Texte(object v, string defaut = "")
        {
            // Null, DBNull and blank text all return the default.
            if (v == null || v == DBNull.Value) return defaut;
            string t = v.ToString().Trim();
            return (t.Length == 0) ? defaut : t;
        }
    }
}
