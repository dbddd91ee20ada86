/*
 * Bindable state of the packet viewer: request URL, response status code, displayed request and
 * response texts, a token list and the title, each kept in a backing field and set through
 * SetPropertyCustom, plus the export command.
 */
using IPO_SO_Loggers;
using IPO_SO_Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using System.Net;
using System.Windows.Input;

namespace IPO_SO
{
    internal sealed partial class PacketViewerWindowVM : BaseSoViewModel
    {
        #region Props + Fields

        string _RequestUrl;
        public string RequestUrl
        {
            get => _RequestUrl;
            set => SetPropertyCustom(ref _RequestUrl, value);
        }

        HttpStatusCode? _ResponseCode;
        public HttpStatusCode? ResponseCode
        {
            get => _ResponseCode;
            set => SetPropertyCustom(ref _ResponseCode, value);
        }

        string _RequestContent;
        public string RequestContent
        {
            get => _RequestContent;
            set => SetPropertyCustom(ref _RequestContent, value);
        }

        List<JToken> _Root;
        public List<JToken> Root
        {
            get => _Root;
            set => SetPropertyCustom(ref _Root, value);
        }

        string _ResponseContent;
        public string ResponseContent
        {
            get => _ResponseContent;
            set => SetPropertyCustom(ref _ResponseContent, value);
        }

        string _Title = "";
        public string Title
        {
            get => _Title;
            set => SetPropertyCustom(ref _Title, value);
        }
        #endregion
        ICommand _DoExportCommand;
        public ICommand DoExportCommand
        {
            get
            {
                // The command is created on first access and then reused; its parameter is
                // ignored, and each execution runs DoExport.
                if (_DoExportCommand == null)
                    _DoExportCommand = new EdWpfPack.EdRelayCommand(x => DoExport());
                return _DoExportCommand;
            }
        }
    }

}
