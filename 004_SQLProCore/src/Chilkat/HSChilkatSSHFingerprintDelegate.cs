namespace SQLPro.Core.Chilkat {
    public interface HSChilkatSSHFingerprintDelegate {
        string SSHTunnelKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string host, uint port);
        void SSHTunnelAddKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string fingerprintString, string host, uint port);
        void SSHTunnelClearAllFingerprints();
    }
}
