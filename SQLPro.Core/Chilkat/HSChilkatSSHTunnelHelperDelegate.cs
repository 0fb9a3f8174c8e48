/*
 * Lets a tunnel helper ask its delegate whether to accept a fingerprint string.
 */
namespace SQLPro.Core.Chilkat {
    public interface HSChilkatSSHTunnelHelperDelegate {
        bool RequestAcceptanceOfFingerprintString(HSChilkatSSHTunnelHelper sshTunnelHelper, string fingerprintString);
    }
}
