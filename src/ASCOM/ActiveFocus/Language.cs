/*
 * Translates user-interface text between the internal language "ja" and the language of the
 * current thread culture, and shrinks layout for non-internal languages. The constructor picks the
 * target language and builds an empty two-column pair table, load_massage fills that table from a
 * pair file, and get_massage looks text up in it. The convert, convert2, convert3 and
 * MessageBox_Show members push text through get_massage, while the do_it members and convert scale
 * fonts and vertical layout by shlinkrate. get_string uses only a fixed built-in switch and never
 * touches the table.
 */
using System;
using System.Linq;

using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ASCOM.ActiveFocus
{
    // 多言語対応
    public class Language
    {
        /// <summary>
        /// Compared with the part of a culture name before its first dash, so a culture such as
        /// "ja-JP" counts as the internal language.
        /// </summary>
        public const string key = "ja"; // 内部で使用する言語

        /// <summary>
        /// Applied to font size, control Top and Height, and form client height when the target is
        /// not the internal language; for example a 12pt font becomes 10.32pt and a height of 100
        /// becomes 86 after the int cast.
        /// </summary>
        private const float shlinkrate = 0.86f;      // フォントサイズ比
        private const string orgfontname = "MS UI Gothic";  // フォント名(日本語)
        private const string fontname = "Microsoft Sans Serif Regular"; // フォント名(英語)

        /// <summary>
        /// Column 0 "key" holds internal-language text and is the primary key, and column 1 "conv"
        /// holds target-language text.
        /// </summary>
        private DataTable table;    // 内部言語ペアテーブル
        /// <summary>
        /// Set from the thread culture in the constructor and changeable afterwards through
        /// current_language.
        /// </summary>
        private string lang = ""; // 対象言語

        // 構築
        public Language()
        {
            lang = current_culture();

            table = new DataTable("language");

            DataColumn column;

            DataColumn[] pks = new DataColumn[1];

            // 内部言
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "key";
            table.Columns.Add(column);
            pks[0] = column;

            // 対象言
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "conv";
            table.Columns.Add(column);

            // With "key" as the primary key, adding a second row with the same key throws, and
            // load_massage catches that.
            table.PrimaryKey = pks;
        }

        // 抹消
        ~Language()
        {
            table.Dispose();
        }

        // 現在の言語
        public static string current_culture()
        {
            System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            // For example "en-US" yields "en", and an empty culture name yields an empty string.
            return Language.major(ci.Name);
        }

        // 内部文字列取得
        public static string get_string(string massage)
        {
            // Under the internal culture the input comes back unchanged; otherwise only the five
            // listed strings are mapped and any other input yields an empty string.
            if (Language.current_culture() == Language.key)
            {
                return massage;
            }

            switch (massage)
            {
                case "二重起動は禁止されています。":
                    return "Duplicate activation was inhibitied.";
                case "β-SGR":
                    return "b-SGR";
                case "対象ソフトで異常が発生しました。":
                    return "Addin-exposure rise error.";
                case "対象ソフトに接続出来ません。":
                    return "Addin-exposure was not available.";
                case "レリーズ":
                    return "Exposure";
            }

            return "";
        }

        // 対象言語
        public string current_language
        {
            get { return lang; }
            set { lang = value; }
        }

        // テーブルに有る項目数
        public int contentsOfTable
        {
            get { return table.Rows.Count; }
        }

        // 指定文字列取得
        public string get_massage(string massage)
        {
            string templete = massage;

            if (table.Rows.Count > 0)
            {
                // Doubles single quotes so the text can sit inside the quoted literal of the
                // Select filter expression.
                string quoted = templete.Replace("'", "''");

                // 内部言から対象言に
                if (lang != Language.key)
                {
                    DataRow[] row = table.Select("key = '" + quoted + "'");
                    if (row.Length > 0)
                    {
                        // The first match wins, and unmatched text passes through unchanged.
                        templete = row[0][1].ToString();
                    }
                }
                else // 対象言から内部言に
                {
                    DataRow[] row = table.Select("conv = '" + quoted + "'");
                    if (row.Length > 0)
                    {
                        templete = row[0][0].ToString();
                    }
                }
            }

            // Runs whether or not a match was found, so pair-file entries can encode line breaks
            // as "%r%n".
            templete = templete.Replace("%r%n", "\r\n");

            return templete;
        }

        /*
        * 言語ファイル読込
        * 
        * 内部言語で作った文字列に対して、対象言語用のペア文字列を用意する。
        * 
        * 内部言語と一致した場合、テーブルに記録する。
        * 
        * ソフト制作では、内部言語で故障なく機能することを実施した後に、ペアファイルを用意する。
        * 
        */
        public void load_massage(String path)
        {
            if (lang == Language.key)
            {
                return;
            }

            if (File.Exists(path) == false)
            {
                return;
            }

            // Seeded with "#" so the loop reads at least one line, skipping blank and "#" lines to
            // reach the header; a file that ends before any header throws.
            string line = "#";
            using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
            {
                while (line.Trim().Length == 0 || line.Substring(0, 1) == "#")
                {
                    if (sr.EndOfStream)
                    {
                        throw new Exception("Data dose not exist.");
                    }
                    line = sr.ReadLine();
                }

                // The header is split on commas or semicolons, and its first field must name the
                // internal language; for example with header "ja;en;de" and lang "de" the loop
                // below picks index 2.
                string[] aa = line.Split(new char[] { ',', ';' });

                if (Language.key == Language.major(aa[0]) && aa.Length >= 2)
                {
                    { // 言語ファイルを読込
                        // Defaults to the first target column when lang is not listed in the
                        // header.
                        int index = 1;

                        for (int i = 1; i < aa.Length; i++)
                        {
                            if (lang == major(aa[i]))
                            {
                                index = i;
                                break;
                            }
                        }

                        // Earlier entries are cleared only after a valid header, so a file with a
                        // bad header leaves the table as it was.
                        table.Clear();

                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.Trim().Length > 0 && line.Substring(0, 1) != "#")
                            {
                                // Data lines split only on ';', unlike the header, and lines with
                                // too few fields are skipped; only leading whitespace is trimmed.
                                string[] p = line.Split(new char[] { ';' });

                                if (p.Length > index)
                                {
                                    try
                                    {
                                        DataRow row = table.NewRow();
                                        row[0] = p[0].TrimStart();
                                        row[1] = p[index].TrimStart();
                                        table.Rows.Add(row);
                                    }
                                    catch
                                    {
                                        // A rejected row, such as a duplicate key, is reported and
                                        // skipped, and loading continues.
                                        MessageBox.Show("\"" + p[0].TrimStart() + "\" - rejected");
                                    }
                                }
                            }
                        }
                    } // 言語ファイルを読込
                }

                sr.Close();
            }
        }

        // 言語名の主要部分
        private static string major(string language)
        {
            string s = language.Trim();
            int l = s.IndexOf('-');
            // Requiring a dash past position 0 keeps a string that starts with '-' whole;
            // "zh-Hant-TW" becomes "zh".
            if (l > 0)
            {
                s = s.Substring(0, l);
            }

            return s;
        }

        // 表示調整
        public void convert(Control.ControlCollection cs, ToolTip tc)
        {
            foreach (Control c in cs)
            {
                // get_massage also runs when the target is the internal language, which then does
                // the reverse lookup.
                c.Text = get_massage(c.Text);
                if (lang != Language.key && c.Font.Name == orgfontname)
                {
                    c.Font = new Font(fontname, c.Font.Size * shlinkrate, c.Font.Style);
                }

                if (tc != null)
                {
                    // A tooltip is rewritten only when the control already has a non-empty one.
                    string s = tc.GetToolTip(c);
                    if (s != "")
                    {
                        tc.SetToolTip(c, get_massage(s));
                    }
                }

                if (c.HasChildren)
                {
                    convert(c.Controls, tc);
                }
            }
        }

        // 表示調整
        public void convert2(ToolStripItemCollection ts, bool menu)
        {
            // The menu path expects every item to be a ToolStripMenuItem and recurses into
            // drop-downs.
            if (menu == true)
            {
                foreach (ToolStripMenuItem tsmi in ts)
                {
                    tsmi.Text = get_massage(tsmi.Text);

                    if (tsmi.HasDropDownItems == true)
                    {
                        convert2(tsmi.DropDownItems, true);
                    }
                }
            }
            else
            {
                // The non-menu path does not recurse, but it does swap fonts like convert.
                foreach (ToolStripItem c in ts)
                {
                    c.Text = get_massage(c.Text);
                    if (lang != Language.key && c.Font.Name == orgfontname)
                    {
                        c.Font = new Font(fontname, c.Font.Size * shlinkrate, c.Font.Style);
                    }
                }
            }
        }

        // 表示調整 MenuItem用
        public void convert3(Menu.MenuItemCollection ts, bool menu)
        {
            // With menu false nothing is changed.
            if (menu == true)
            {
                foreach (MenuItem tsmi in ts)
                {
                    tsmi.Text = get_massage(tsmi.Text);

                    if (tsmi.MenuItems.Count > 0)
                    {
                        convert3(tsmi.MenuItems, true);
                    }
                }
            }
        }

        // 表示調整
        public void do_it_form(Form F)
        {
            if (lang != Language.key)
            {
                if (F.HasChildren)
                {
                    do_it_controls(F.Controls);
                }
                // Runs after the controls are scaled; for example a client height of 400 becomes
                // 344 while the width is kept.
                Size size = F.ClientSize;
                size.Height = (int)(size.Height * shlinkrate);
                F.ClientSize = size;
            }
        }

        // 表示調整
        public void do_it_controls(Control.ControlCollection cs)
        {
            if (lang != Language.key)
            {
                foreach (Control c in cs)
                {
                    // Child positions are relative to their parent, so both the parent and its
                    // children are scaled.
                    do_one(c);

                    if (c.HasChildren)
                    {
                        do_it_controls(c.Controls);
                    }
                }
            }
        }

        // 表示調整
        public void do_one(Control c)
        {
            if (lang != Language.key)
            {
                // Only vertical position and height shrink, and Left and Width stay as they are;
                // for example Top 50 becomes 43.
                c.Top = (int)(c.Top * shlinkrate);
                c.Height = (int)(c.Height * shlinkrate);
            }
        }

        // Windows標準MessageBox.Show()の代用
        public DialogResult MessageBox_Show(string message)
        {
            // Each overload translates the message and caption before showing the standard box,
            // and passes buttons and icon through unchanged.
            return MessageBox.Show(get_massage(message));
        }
        public DialogResult MessageBox_Show(string message, string caption)
        {
            return MessageBox.Show(get_massage(message), get_massage(caption));
        }
        public DialogResult MessageBox_Show(string message, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(get_massage(message), get_massage(caption), buttons);
        }
        public DialogResult MessageBox_Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(get_massage(message), get_massage(caption), buttons, icon);
        }

    }
}
