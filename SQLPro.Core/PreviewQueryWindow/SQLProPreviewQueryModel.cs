/*
 * Carries what the preview window's model constructor reads: title and information texts, the
 * connection, the loader that produces the query, the transaction checkbox mode and the callback
 * run after a successful execution.
 */
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using System;

namespace SQLPro.Core.PreviewQueryWindow
{
    public class SQLProPreviewQueryModel
    {
        public string Title { set; get; }
        public string InformationText { get; set; }
        public string AcceptTitle { get; set; }
        public string ProgressTitle { get; set; }
        public SQLProDBC DBC { get; set; }

        public HSQueryLoader QueryLoader { set; get; }

        public SQLProPreviewQueryModelTransactionOption TransactionOption { get; set; }

        public Action OnQueryExecutedSuccessfully { get; set; } 
}
}
