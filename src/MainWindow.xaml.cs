/*
 * Scans a folder chosen by the user for Access `.mdb` files and repairs each one in two passes
 * over its data. The first pass fills in empty `Designation` values in `EOuv` or `EXmx` from the
 * matching `Etude` rows. The second pass removes repeated `Type N` entries inside each `EOuv` row
 * and shifts later entries down. Work runs on the UI thread, with the progress bar repainted
 * through the dispatcher. A per-file flag ensures each changed file is listed and counted only
 * once in the final summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Threading;

namespace CorrectifDevis
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created anew on each click, so no earlier selection carries over between browses.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog m_folderDialog;

        /// <summary>
        /// Matches the signature of `DependencyObject.SetValue(DependencyProperty, object)`, so
        /// `progBar.SetValue` can be wrapped and queued on the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, object value);

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            // Show a folder browser
            m_folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog result is not checked: whatever `SelectedPath` holds once the dialog
            // closes is copied into the box, including after a cancel.
            m_folderDialog.ShowDialog();

            // Set the text box with the selected path
            txtFolder.Text = m_folderDialog.SelectedPath;
        }

        /// <summary>
        /// Processes every file in the folder in turn, but stops the whole run at the first file
        /// that cannot be opened or whose update throws, so the summary is then not shown.
        /// </summary>
        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            // True once the current file has been counted, so several fixes in one file add only
            // one entry and one to the total.
            Boolean trouve = false;
            int nbModifie = 0;

            if (!Directory.Exists(txtFolder.Text))
            {
                MessageBox.Show("Ce répertoire n'existe pas !");

                return;
            }

            DirectoryInfo repertoire = new System.IO.DirectoryInfo(txtFolder.Text);
            filesList.Items.Clear();

            progBar.Minimum = 0;

            // The maximum is taken from this listing, while the loop below lists the folder again.
            progBar.Maximum = repertoire.GetFiles().Count();
            progBar.Value = 0;


            // Kept as a double because it is boxed directly into `ProgressBar.ValueProperty`,
            // which holds a double.
            double fileCount = 0;
            foreach (FileInfo fichier in repertoire.GetFiles())
            {
                fileCount++;
                UpdateProgressBarDelegate updatePbDelegate = new UpdateProgressBarDelegate(progBar.SetValue);
                // Invoking at `Background` priority from the UI thread lets queued higher-priority
                // work, such as rendering, run first, so the bar visibly advances during this long
                // loop.
                Dispatcher.Invoke(DispatcherPriority.Background, updatePbDelegate,
                    ProgressBar.ValueProperty, fileCount);

                string extension = fichier.Name;

                trouve = false;

                // Takes the last four characters as the extension, so `devis.MDB` yields `.MDB`,
                // which the case-insensitive compare below accepts; a name of four characters or
                // fewer is compared whole.
                if (4 < fichier.Name.Length)
                {
                    extension = fichier.Name.Substring(fichier.Name.Length - 4);
                }

                if (0 == String.Compare(extension, ".mdb", true))
                {
                    string fic = txtFolder.Text + "\\" + fichier.Name;
                    // Opens the file through the Jet 4.0 OLE DB provider, which reads `.mdb`
                    // databases.
                    OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;"
                                                    + "Data Source=" + fic);
                    DataSet ds = new DataSet();
                    string query;

                    try
                    {
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);

                        // Leaves the whole button handler, so later files are skipped as well.
                        return;
                    }
                    
                    #region Etude
                    try
                    {

                        query = "SELECT * FROM Etude;";

                        OleDbDataAdapter dataAdapter =
                            new OleDbDataAdapter(query, con);

                        dataAdapter.Fill(ds);

                        // Each `Etude` row with `Type`, `Code` and `NumCode` all set points to
                        // rows in `EOuv` or `EXmx` that share those three keys, named `Num Code`
                        // there.
                        DataRowCollection dataRowCollection = ds.Tables[0].Rows;

                        foreach (DataRow dataRow in dataRowCollection)
                        {
                            if (!dataRow.IsNull("Type") && !dataRow.IsNull("Code") && !dataRow.IsNull("NumCode"))
                            {
                                String requete = " UPDATE ";

                                int compareType = Convert.ToInt32(dataRow["Type"]);
                                // Bounds are exclusive: `Type` 550 or 30500 goes to `EOuv`, while
                                // 500, 600 or 31000 goes to `EXmx`.
                                if (((500 < compareType) && (600 > compareType)) || ((30000 < compareType) && (31000 > compareType)))
                                {
                                    query = "SELECT * FROM EOuv WHERE Type=? AND Code=? AND [Num Code]=?;";

                                    requete += " EOuv ";
                                }
                                else
                                {
                                    query = "SELECT * FROM EXmx WHERE Type=? AND Code=? AND [Num Code]=?;";

                                    requete += " EXmx ";
                                }

                                // OLE DB binds `?` placeholders by position, so parameters must be
                                // added in the order Type, Code, Num Code, whatever their names.
                                OleDbCommand selectCommand = new OleDbCommand(query, con);
                                selectCommand.Parameters.AddWithValue("@Type", dataRow["Type"]);
                                selectCommand.Parameters.AddWithValue("@Code", dataRow["Code"].ToString());
                                selectCommand.Parameters.AddWithValue("@NumCode", dataRow["NumCode"]);

                                OleDbDataAdapter dataAdapter2 =
                                    new OleDbDataAdapter(selectCommand);
                                OleDbCommandBuilder mupdatebuilder = new OleDbCommandBuilder(dataAdapter2);
                                DataSet dataSet = new DataSet();

                                dataAdapter2.Fill(dataSet);

                                DataRowCollection dataRowCollection2 = dataSet.Tables[0].Rows;

                                foreach (DataRow dataRow2 in dataRowCollection2)
                                {
                                    // Only rows with no designation are changed; the `Libelle` of
                                    // the `Etude` row is copied into them.
                                    if (dataRow2.IsNull("Designation"))
                                    {
                                        dataRow2["Designation"] = dataRow["Libelle"];
                                        String requeteLigne = requete + " SET [Designation]=? ";
                                        requeteLigne += " WHERE [Type]=?";
                                        requeteLigne += " AND [Code]=? ";
                                        requeteLigne += " AND [Num Code]=?";

                                        // The parameters hold fixed values taken from the `Etude`
                                        // row rather than column mappings, so the statement
                                        // matches on the same three keys used by the select.
                                        dataAdapter2.UpdateCommand = new OleDbCommand(requeteLigne, con);
                                        dataAdapter2.UpdateCommand.Parameters.AddWithValue("@Designation", dataRow["Libelle"].ToString());
                                        dataAdapter2.UpdateCommand.Parameters.AddWithValue("@Type", dataRow["Type"]);
                                        dataAdapter2.UpdateCommand.Parameters.AddWithValue("@Code", dataRow["Code"].ToString());
                                        dataAdapter2.UpdateCommand.Parameters.AddWithValue("@NumCode", dataRow["NumCode"]);

                                        dataAdapter2.Update(dataSet.Tables[0]);

                                        if (!trouve)
                                        {
                                            nbModifie++;
                                            filesList.Items.Add(fichier.Name);
                                            filesList.ScrollIntoView(filesList.Items[(filesList.Items.Count - 1)]);
                                        }

                                        trouve = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);

                        con.Close();

                        return;
                    }
                    #endregion
                    #region EOuv
                    // Second pass: works through every `EOuv` row, whose ten numbered slots each
                    // hold `Type`, `CHeures`, `FG`, `Benef-PV` and `Benef fixe`.
                    try
                    {
                        query = "SELECT * FROM EOuv;";

                        OleDbDataAdapter dataAdapter =
                            new OleDbDataAdapter(query, con);
                        OleDbCommandBuilder mupdatebuilder = new OleDbCommandBuilder(dataAdapter);

                        ds = new DataSet();
                        dataAdapter.Fill(ds);

                        DataRowCollection dataRowCollection = ds.Tables[0].Rows;

                        foreach (DataRow dataRow in dataRowCollection)
                        {
                            // Number of duplicate slots cleared so far in this row; a later new
                            // type moves back by this many slots.
                            int decal = 0;
                            // Positive types already kept in this row, used to detect repeats.
                            List<int> list = new List<int>();
                            for (int i = 1; 10 >= i; i++)
                            {
                                String strType = String.Format("Type {0}", i);
                                String strCHeures = String.Format("CHeures {0}", i);
                                String strFg = String.Format("FG {0}", i);
                                String strBenefPV = String.Format("Benef-PV {0}", i);
                                String strBenefFxe = String.Format("Benef fixe {0}", i);

                                // Empty fields get defaults first: type 0, factors 1 and the
                                // fixed-profit flag false. That way the copies and the parse below
                                // never meet a null.
                                if (dataRow.IsNull(strType))
                                    dataRow[strType] = 0;
                                if (dataRow.IsNull(strCHeures))
                                    dataRow[strCHeures] = 1;
                                if (dataRow.IsNull(strFg))
                                    dataRow[strFg] = 1;
                                if (dataRow.IsNull(strBenefPV))
                                    dataRow[strBenefPV] = 1;
                                if (dataRow.IsNull(strBenefFxe))
                                    dataRow[strBenefFxe] = false;

                                int type = int.Parse(dataRow[strType].ToString());

                                // A type of 0 or less marks an empty slot; it is neither recorded
                                // nor shifted.
                                if (0 < type)
                                {
                                    if (!list.Contains(type))
                                    {
                                        list.Add(type);
                                        // Example with types 3, 5, 3, 7 in slots 1 to 4: slot 3
                                        // repeats 3, so it is cleared and `decal` becomes 1. Slot
                                        // 4 then holds the new type 7, which moves to slot 3, and
                                        // slot 4 is reset, giving 3, 5, 7, 0.
                                        if (0 != decal)
                                        {
                                            String strTypeM1 = String.Format("Type {0}", i - decal);
                                            String strCHeuresM1 = String.Format("CHeures {0}", i - decal);
                                            String strFgM1 = String.Format("FG {0}", i - decal);
                                            String strBenefPVM1 = String.Format("Benef-PV {0}", i - decal);
                                            String strBenefFxeM1 = String.Format("Benef fixe {0}", i - decal);

                                            dataRow[strTypeM1] = dataRow[strType];
                                            dataRow[strCHeuresM1] = dataRow[strCHeures];
                                            dataRow[strFgM1] = dataRow[strFg];
                                            dataRow[strBenefPVM1] = dataRow[strBenefPV];
                                            dataRow[strBenefFxeM1] = dataRow[strBenefFxe];

                                            // The source slot is reset to the same defaults as an
                                            // empty slot once its values have moved.
                                            dataRow[strType] = 0;
                                            dataRow[strCHeures] = 1;
                                            dataRow[strFg] = 1;
                                            dataRow[strBenefPV] = 1;
                                            dataRow[strBenefFxe] = false;
                                        }
                                    }
                                    else
                                    {
                                        // A repeated type is dropped entirely, with all five of
                                        // its values reset.
                                        dataRow[strType] = 0;
                                        dataRow[strCHeures] = 1;
                                        dataRow[strFg] = 1;
                                        dataRow[strBenefPV] = 1;
                                        dataRow[strBenefFxe] = false;

                                        decal++;
                                    }
                                }
                            }

                            // Only rows where a duplicate was removed are written back.
                            if (0 != decal)
                            {
                                query = "UPDATE EOuv SET ";
                                List<object> valeurs = new List<object>();

                                // Builds a `SET` list of all 50 slot columns, with a comma between
                                // groups except after slot 10, and collects one value per
                                // placeholder in the same order.
                                for (int i = 1; 10 >= i; i++)
                                {
                                    String strType = String.Format("Type {0}", i);
                                    String strCHeures = String.Format("CHeures {0}", i);
                                    String strFg = String.Format("FG {0}", i);
                                    String strBenefPV = String.Format("Benef-PV {0}", i);
                                    String strBenefFxe = String.Format("Benef fixe {0}", i);

                                    query += " [" + strType + "]=?,";
                                    valeurs.Add(dataRow[strType]);
                                    query += " [" + strCHeures + "]=?,";
                                    valeurs.Add(dataRow[strCHeures]);
                                    query += " [" + strFg + "]=?,";
                                    valeurs.Add(dataRow[strFg]);
                                    query += " [" + strBenefPV + "]=?,";
                                    valeurs.Add(dataRow[strBenefPV]);
                                    query += " [" + strBenefFxe + "]=?";
                                    valeurs.Add(dataRow[strBenefFxe]);

                                    if (10 != i)
                                        query += ",";
                                }

                                // The last three values go with the `WHERE` placeholders, giving
                                // 53 positional parameters in total.
                                query += " WHERE Type=? AND Code=? AND [Num Code]=?";
                                valeurs.Add(dataRow["Type"]);
                                valeurs.Add(dataRow["Code"]);
                                valeurs.Add(dataRow["Num Code"]);


                                dataAdapter.UpdateCommand = new OleDbCommand(query, con);
                                foreach (object valeur in valeurs)
                                    dataAdapter.UpdateCommand.Parameters.AddWithValue("@p" + dataAdapter.UpdateCommand.Parameters.Count, valeur);
                                dataAdapter.Update(ds.Tables[0]);

                                if (!trouve)
                                {
                                    nbModifie++;

                                    filesList.Items.Add(fichier.Name);
                                    filesList.ScrollIntoView(filesList.Items[(filesList.Items.Count - 1)]);
                                }

                                trouve = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);

                        con.Close();

                        return;
                    }

                    #endregion

                    // Reached only when both passes succeed for this file.
                    con.Close();
                }
            }

            // Counts files with at least one change, not the number of rows changed.
            string message = nbModifie.ToString() + " fichier(s) impacté(s)\n";

            MessageBox.Show(message);

            // Resets the bar so the next run starts empty.
            progBar.Value = 0;
        }
    }
}
