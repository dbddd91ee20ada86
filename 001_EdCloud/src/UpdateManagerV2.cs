using System;
using System.Reflection;
using EdModels;

namespace EdCloud
{
    public sealed class UpdateManagerV2 : IDisposable
    {
        private readonly AppVersionInfo _curVersion;

        private AppOnFtp _app;
        private string _localDir;
        private bool _useFtp;
        public bool SuccessUpdateFlag;


        public UpdateManagerV2(AppOnFtp app, Assembly asm, string localDir)
        {
            _app = app;
            _curVersion = asm.GetVersion();
            _localDir = localDir;
            // A null or empty folder selects the FTP source. Any other value selects the local
            // folder.
            _useFtp = string.IsNullOrEmpty(localDir);
        }


        public void ProcessUpdate()
        {
            // Reset at the start of every run, so a true value never carries over from an earlier
            // run.
            SuccessUpdateFlag = false;
            if (_useFtp) {
                ProcessUpdateFromFtp();
            } else {
                ProcessUpdateFromDir();
            }
        }


        private void ProcessUpdateFromFtp()
        {
        }


        private void ProcessUpdateFromDir()
        {
        }

        public void Dispose()
        {
        }
    }
}
