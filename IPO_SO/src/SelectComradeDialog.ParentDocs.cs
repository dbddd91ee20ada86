using EdDelo;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Picks;
using IPO_SO_Shared.ResultSets;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для SelectComradeDialog.xaml
    /// </summary>
    public partial class SelectComradeDialog : Window
    {
        private async Task<bool> ProcessParentDocsAsync(int selectedCitizenIsn)
        {
            bool stopReg = false;
            List<ParentDoc> pdocs = new List<ParentDoc>();
            if (Hatiko.ApiKind == DeloApiKind.Direct)
            {
                using (var rsw = new ResultSetWrapper("Table"))
                {

                    var startDate = DateTime.Today.AddYears(-3).ToString(@"dd\/MM\/yyyy");
                    rsw.EdResultSet.Source.Params["Result"] = "Doc";
                    rsw.EdResultSet.Source.Params["DocKind"] = "Let";
                    rsw.EdResultSet.Source.Params["Author.Citizen"] = selectedCitizenIsn;
                    rsw.EdResultSet.Source.Params["Rc.DocDate"] = startDate + ":NULL";
                    rsw.EdResultSet.Locked = false;
                    rsw.EdResultSet.Fill();
                    if (rsw.EdResultSet.ErrCode != 0)
                    {
                        EdMessa.ShowError(rsw.EdResultSet.ErrText);
                    }

                    foreach (var rc in rsw.EdResultSet)
                    {
                        int isn = Convert.ToInt32(rc.Isn);
                        string num = Convert.ToString(rc.REGNUM);
                        DateTime dat = Convert.ToDateTime(rc.DOCDATE);
                        string corr = Convert.ToString(rc.Author[0].Citizen.Name);
                        string contents;
                        var temp = Convert.ToString(rc.Contents);
                        if (temp != null)
                            contents = temp.Trim();
                        else
                            contents = null;
                        var pd = new ParentDoc(isn, num, dat, corr, contents);
                        pdocs.Add(pd);
                    }
                }
            }
            else
            {
                var startDate = DateTime.Today.AddYears(-3).ToString("MM.dd.yyyy");
                var qr = $@"{{result: docRcsPg(first: 1000,filter:{{and:[{{docDate:{{greaterOrEqual:{{value:""{startDate}""}}}}}}{{kindDoc:{{equal:{{value:2}}}}}}{{refLetters:{{any:{{isnCitizen:{{equal:{{value:{selectedCitizenIsn}}}}}}}}}}}]}}){{items{{isnDoc,freeNum,docDate,annotat,refLetters{{citizen{{isnCitizen,citizenSurname}}}}}}}}}}";
                dynamic res = await Hatiko.CurrentProvider.ExecuteDynamicAsync(qr);

                foreach (var item in res.data.result.items)
                {
                    int isn = Convert.ToInt32(item.isnDoc);
                    string num = Convert.ToString(item.freeNum);
                    DateTime dat = Convert.ToDateTime(item.docDate);
                    string corr = Convert.ToString(item.refLetters[0].citizen.citizenSurname);
                    string contents;
                    var temp = Convert.ToString(item.annotat);
                    if (temp != null)
                        contents = temp.Trim();
                    else
                        contents = null;

                    var pd = new ParentDoc(isn, num, dat, corr, contents);
                    pdocs.Add(pd);
                }
            }
            if (pdocs.Count > 0)
            {
                var w = new ParentDocsWindow(this, pdocs);
                w.ShowDialog();
                if (w.ButtonAction == 0)
                    stopReg = true;
            }
            return stopReg;
        }

    }
}
