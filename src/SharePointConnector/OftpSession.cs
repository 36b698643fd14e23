/*
 * Runs one side of an OFTP session: capability exchange and optional secure authentication,
 * sending files as credit-limited data buffers, receiving files into local paths or a supplied
 * stream, and end-to-end responses. Work starts through ProcessStep, which holds the lock on hpi
 * and drives send-and-wait helpers. OnDataReceived rebuilds inbound packets, handles data and
 * end-file packets at once, and clears waitingForResponse so a blocked WaitForAck returns and
 * HandleResponse can dispatch on packet[0]. Outgoing files pass through EncodeStream (sign,
 * compress, encrypt) and incoming ones through WriteIncomingData and DecodeFile (decrypt,
 * decompress, verify). LogPacket tracks transferState and turns the speaker role on each
 * change-direction packet.
 */
using System;
using System.IO;
using SharePointConnector;

namespace SharePointConnector 
{
  internal sealed class  OftpSession :  OftpEngine 
  {
    /// <summary>
    /// Counts of body and header bytes collected so far for the packet being read; OnDataReceived
    /// compares them with packet.Length and header.Length to know how many bytes are still due.
    /// </summary>
    private int bodyRead = 0;
    private int headerRead = 0;
    /// <summary>
    /// Body of the last complete inbound packet, without its 4-byte header; packet[0] is the
    /// command byte that HandleResponse and the Process methods switch on, and the offsets they
    /// parse are relative to it.
    /// </summary>
    private byte[] packet = ProtocolBase.N;
    /// <summary>
    /// 0 while the 4-byte header is being collected, 1 while the body whose size the header gave is
    /// being collected.
    /// </summary>
    private int readState = 0;
    /// <summary>
    /// Holds the header of the last inbound packet so LogPacket can put it back in front of the
    /// body before raising the packet event.
    /// </summary>
    private byte[] header = new byte[4];
    /// <summary>
    /// Step number RunStep is running; RunStep saves the old value and restores it in its finally
    /// block, so nested ProcessStep calls unwind to the outer step.
    /// </summary>
    private int currentOperation = 0;
    private int certificateType = 0;
    /// <summary>
    /// 0 selects "3DES" and 1 "AESCBC256" in every CMS helper here, and it also picks the cipher
    /// suite number written by BuildStartFileHeader; other values set neither.
    /// </summary>
    private int encryptionAlgorithm = 0;
    private int receiptHashAlgorithm = 0;
    private int recipientCertificateType = 0;

    private bool compressed = false;
    private bool overwriteFiles = false;
    /// <summary>
    /// True while a file is being received; ReceiveFiles keeps calling XF until ProcessEndFile, a
    /// rejection in ProcessStartFile, ProcessEndFileNegative, ProcessEndSession or step 20 clears
    /// it.
    /// </summary>
    private bool receiving = false;
    /// <summary>
    /// Set only by ProcessEndFile; ReceiveFiles reads it to tell a completed file from a rejected
    /// or aborted one.
    /// </summary>
    private bool fileReceived = false;
    private bool signedReceipt = false;
    /// <summary>
    /// Set by WaitForAck and cleared by OnDataReceived after each complete packet, which ends the
    /// wait loop.
    /// </summary>
    private bool waitingForResponse = false;
    /// <summary>
    /// Once true, an inbound end-session packet is handled inside OnDataReceived rather than only
    /// by a caller waiting in WaitForAck; the catch in RunStep clears it.
    /// </summary>
    private bool transferActive = false;
    /// <summary>
    /// Whether this side currently holds the turn to send commands; ToggleDirection flips it for
    /// every change-direction packet LogPacket sees, in either direction.
    /// </summary>
    private bool isSpeaker = true;
    private bool friendlyLogFormat = true;
    private bool deleteOnError = true;

    private int protocolVersion = 3;
    private bool failOnUntrustedCert = true;
    private bool sendReceipt = true;
    private bool sendCdAfterEfpa = false;
    private bool enforceProtocolVersion = false;
    private bool fireEndResponseOnSend = true;
    private bool disconnectAfterEndSession = true;
    private bool allowRouting = true;
    private bool acceptAnySfid = false;
    private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";

    /// <summary>
    /// Taken from the incoming start-file header at version 3: 1 or 3 turns on encryption, 2 or 3
    /// signing, and any nonzero value counts as secured, all only when protocolVersion is at least
    /// 3.
    /// </summary>
    private int securityLevel = 0;
    private string localSfid = "";
    /// <summary>
    /// Name reported after EncodeStream writes its result to a .processed file; the EncodeFile
    /// property returns it.
    /// </summary>
    private string encodedFileName = "";
    /// <summary>
    /// Final temp file EncodeStream produced for sending; SendFileData deletes it in its finally
    /// block and uses it as the local name in progress events.
    /// </summary>
    private string processedFilePath = "";
    private string remoteSfid = "";
    private string tempPath = "";
    private string trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
    private string receivedFileDirectory = ".";

    /// <summary>
    /// One-element array so RaiseFileQuery and RaiseFileSending handlers can replace the local path
    /// in place; element 0 is the path written, decoded and reported for the current incoming file.
    /// </summary>
    private string[] receivedFileNames = new String[1];

    private int followRedirects = 0;

    /// <summary>
    /// Path of the .tmp file that receives raw data when the incoming file is secured or compressed
    /// and not routed; empty when data goes straight to receivedFileNames[0].
    /// </summary>
    private string tempReceivedFile = "";
    private string fileDescription = "";
    private string sendingFile = "";
    private string virtualFileName = "";
    private int receivedBufferCount = 0;

    private int maxRecordSize = 0;
    private int recordCount = 0;
    private int restartPosition = 0;
    private int fileFormat = 0;
    private long bytesSent = 0;

    private long bytesReceived = 0;
    private ByteSource outputStream = null;
    private Certificate decryptionCertificate = null;
    private Certificate keyCertificate = null;
    private Certificate receiptSigningCertificate = null;
    private Certificate signingCertificate = null;
    private Certificate authenticationCertificate = null;
    private Certificate encryptionCertificate = null;
    private Certificate verificationCertificate = null;
    private Certificate receiptVerificationCertificate = null;
    private Certificate remoteAuthenticationCertificate = null;
    private Certificate signerCertificate = null;
    private Certificate additionalEncryptionCertificate = null;
    private OftpDateTime fileDateTime = null;
    private string sendingFileDateTime = "";
    /// <summary>
    /// Progress marker set by LogPacket from each command byte seen, and also by SendPacket for a
    /// receipt-less positive end file and by ToggleDirection.
    /// </summary>
    private int transferState = 0;
    private bool retry = false;
    private bool allowRetry = false;

    /// <summary>
    /// Start-file header state for the file being sent and for the file being received; both are
    /// replaced by ResetState and, when a signed receipt is requested, also collect the file data
    /// fed through mX.
    /// </summary>
    FileHeaderWriter outgoingFileHeader = new FileHeaderWriter();
    FileHeaderWriter incomingFileHeader = new FileHeaderWriter();
    SessionCapabilities localCapabilities = new SessionCapabilities();
    SessionCapabilities remoteCapabilities = new SessionCapabilities();
    /// <summary>
    /// End-response state: the outgoing one is filled from the received file header and sent by
    /// step 21, the incoming one is parsed from received 69 and 78 packets.
    /// </summary>
    EndResponseBuilder outgoingEndResponse = new EndResponseBuilder();
    EndResponseBuilder incomingEndResponse = new EndResponseBuilder();
    SessionErrorPacket errorPacket = new SessionErrorPacket();
    CertificateList certificates = new CertificateList();

    private string localSsid = "";
    private string localPassword = "";
    private int exchangeCertStoreType = 8;
    private string exchangeCertSubject = "*";
    private string receivedFileNameFormat = "%VirtualFileName%";
    private string answerReasonCode = "";

    private string answerReasonText = "";
    private int fileHashAlgorithm = 1;
    /// <summary>
    /// Event sink taken from the owner or from SetEventSink when it implements IOftpEvents; every
    /// Raise method checks it for null, so events are silently skipped without one.
    /// </summary>
    private IOftpEvents events;

    private static bool usesForwardSlash = '/' == PathHelper.qT();

    /// <summary>
    /// Picks up the owner as event sink when it implements IOftpEvents, then applies ResetState so
    /// every field starts from the same defaults a reset gives.
    /// </summary>
    public OftpSession(object owner, object context) : base(owner, context)
    {
      if (owner is IOftpEvents) {
        events = (IOftpEvents)owner;
      }
      ResetState();
    }

    public override void SetEventSink(object sink)
    {
      // Only an IOftpEvents sink replaces events; any other object leaves the previous sink in
      // place but is still passed to the base class.
      if (sink is IOftpEvents) {
        events = (IOftpEvents)sink;
      }
      base.SetEventSink(sink);
    }

    public int GetCertificateType() {
      return certificateType;
    }

    public void SetCertificateType(int value)
    {
      certificateType = value;
    }

    public void SetSsid(string value)
    {
      localCapabilities.s(value);
    }

    public string GetLocalSfid()
    {
      return localSfid;
    }

    public void SetLocalSfid(string value)
    {
      localSfid = value;
    }

    public string GetSfid()
    {
      return localCapabilities.p();
    }

    public void SetSfid(string value)
    {
      localCapabilities.q(value);
    }

    public void SetReceivedFileDirectory(string value)
    {
      // A null directory is stored as "", which makes ProcessStartFile set an empty received file
      // name, so WriteIncomingData opens no file unless cnk is set.
      if (value == null) { value = ""; }
      receivedFileDirectory = value;
    }

    public int GetReceiptHashAlgorithm()
    {
      return receiptHashAlgorithm;
    }

    public void SetReceiptHashAlgorithm(int value)
    {
      // Only 0, 1 and 2 are accepted, matching the three names GetHashAlgorithmName can return;
      // anything else fails with code 682 and leaves the old value.
      if (value < 0 || value > 2) {
        throw new CodecException(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
      }
      receiptHashAlgorithm = value;
    }

    public int GetFileHashAlgorithm()
    {
      return fileHashAlgorithm;
    }

    public void SetFileHashAlgorithm(int value)
    {
      if (value < 0 || value > 2) {
        throw new CodecException(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
      }
      fileHashAlgorithm = value;
    }

    /// <summary>
    /// Maps the 0..2 setting to the name handed to the CMS signer in EncodeStream; any other value
    /// yields "".
    /// </summary>
    private string GetHashAlgorithmName(int algorithm)
    {
      if (algorithm == 0) { return "SHA1"; }
      if (algorithm == 1) { return "SHA256"; }
      if (algorithm == 2) { return "SHA512"; }
      return "";
    }

    public void SetMaxRecordSize(int value)
    {
      maxRecordSize = value;
    }

    public void SetOverwriteFiles(bool value)
    {
      overwriteFiles = value;
    }

    public int GetRecipientCertificateType()
    {
      return recipientCertificateType;
    }

    public void SetRecipientCertificateType(int value)
    {
      recipientCertificateType = value;
    }

    public bool UsesSecureAuth()
    {
      return localCapabilities.v();
    }

    public void SetLocalPassword(string value) {
      localPassword = value;
    }

    public void SetRemoteSfid(string value)
    {
      remoteSfid = value;
    }

    public void SetLocalSsid(string value) {
      localSsid = value;
    }

    public int GetCreditCount()
    {
      return localCapabilities.r();
    }

    public void SetCreditCount(int value)
    {
      localCapabilities.f(value);
    }

    /// <summary>
    /// Any value of uG() other than 3 counts as legacy, which makes Disconnect call ff before the
    /// base disconnect.
    /// </summary>
    public bool IsLegacyProtocol()
    {
      return uG() != 3;
    }

    /// <summary>
    /// Chooses one of two fixed value pairs for NU and gc; ResetState calls it with false after its
    /// own NU(3305).
    /// </summary>
    public void SetSecureMode(bool secure)
    {
      NU((secure ? 6619 : 3305));
      gc((secure ? 1 : 3));
    }

    public int GetProtocolVersion()
    {
      return protocolVersion;
    }

    public void SetProtocolVersion(int version)
    {
      // Stored both here and in localCapabilities, so the start-session packet built from
      // localCapabilities advertises the same version; ProcessStartSession later overwrites it
      // with the remote value.
      protocolVersion = version;
      localCapabilities.T(version);
    }

    public string GetFileDateTime()
    {
      // Returns "" when no date is set; below version 2 the date is first formatted with the fixed
      // pattern and parsed back before being formatted with virtualFileDateFormat, otherwise it is
      // formatted directly.
      if (fileDateTime == null) {
        return "";
      } else if (protocolVersion < 2) {
        return ((new OftpDateTime(OftpDateTime.T(fileDateTime.n("MM/dd/yyyy HH:mm:ss"), false))).n(virtualFileDateFormat));
      }
      return fileDateTime.n(virtualFileDateFormat);
    }

    public void SetFileDateTime(string value)
    {
      // An empty string clears the date, so BuildStartFileHeader sends a null date; any other
      // string is parsed through OftpDateTime.T and must be non-null.
      fileDateTime = (value.Length == 0 ? null : new OftpDateTime(OftpDateTime.T(value, false)));
    }

    public void SetFileFormat(int format)
    {
      // Values outside 0..3 fall back to 0; for example 5 is stored as 0, which ReadWriteProperty
      // reports as "U".
      if ((format < 0) || (format > 3)) { format = 0; }
      fileFormat = format;
    }

    public bool HasOutgoingErp()
    {
      return outgoingEndResponse.y();
    }

    public void SetSignErpCreator(bool value)
    {
      outgoingEndResponse.b(value);
      incomingEndResponse.b(value);
    }

    public void SendChangeDirection()
    {
      SendPacket(82, false);
    }

    /// <summary>
    /// Only acts while cO() is true; the speaker sends an end-session packet (70) built from
    /// errorPacket, while the listener sends nothing and at most disconnects.
    /// </summary>
    public void EndSession()
    {
      if (cO()) {
        if (isSpeaker) {
          SendPacket(70, false);
          if (disconnectAfterEndSession) {
            Disconnect();
            return;
          }

          // With disconnectAfterEndSession false, keeps calling XF until cO() returns false
          // instead of closing from this side.
          while (cO()) {
            XF();
          }
        } else {
          if (disconnectAfterEndSession) {
            Disconnect();
          }
        }
      }
    }

    /// <summary>
    /// Returns session state to its defaults and sets the reader back to expecting a 4-byte header.
    /// allowRouting, acceptAnySfid, enforceProtocolVersion, fireEndResponseOnSend,
    /// disconnectAfterEndSession, sendCdAfterEfpa, retry, allowRetry, fileHashAlgorithm,
    /// receivedFileNameFormat and the exchange-certificate settings are not assigned here and keep
    /// their values.
    /// </summary>
    public override void ResetState()
    {
      // Dy gets 4, the header size, as OnDataReceived does after every complete packet.
      this.Dy(4);
      NU(3305);
      SetSecureMode(false);

      packet = ProtocolBase.N;
      header = new byte[4];
      bodyRead = 0;
      headerRead = 0;
      readState = 0;
      currentOperation = 0;
      certificateType = 0;
      encryptionAlgorithm = 0;
      receiptHashAlgorithm = 0;
      recipientCertificateType = 0;
      securityLevel = 0;

      compressed = false;
      overwriteFiles = false;
      receiving = false;
      fileReceived = false;
      signedReceipt = false;
      waitingForResponse = false;
      transferActive = false;
      isSpeaker = true;
      friendlyLogFormat = true;
      deleteOnError = true;

      protocolVersion = 3;
      failOnUntrustedCert = true;
      sendReceipt = true;
      virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";

      localSfid = "";
      encodedFileName = "";
      processedFilePath = "";
      remoteSfid = "";
      tempPath = "";
      trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
      receivedFileDirectory = ".";
      receivedFileNames = new String[1];

      // With cnk null, WriteIncomingData writes received data to files rather than through a CMS
      // pipeline.
      cnk = null;

      fileDescription = "";
      sendingFile = "";
      virtualFileName = "";
      receivedBufferCount = 0;

      maxRecordSize = 0;
      recordCount = 0;
      restartPosition = 0;
      fileFormat = 0;
      bytesSent = 0;

      bytesReceived = 0;
      outputStream = null;
      decryptionCertificate = null;
      keyCertificate = null;
      receiptSigningCertificate = null;
      signingCertificate = null;
      authenticationCertificate = null;
      encryptionCertificate = null;
      verificationCertificate = null;
      receiptVerificationCertificate = null;
      remoteAuthenticationCertificate = null;
      signerCertificate = null;
      additionalEncryptionCertificate = null;
      fileDateTime = null;
      sendingFileDateTime = "";
      outgoingFileHeader = new FileHeaderWriter();
      incomingFileHeader = new FileHeaderWriter();
      localCapabilities = new SessionCapabilities();
      remoteCapabilities = new SessionCapabilities();
      outgoingEndResponse = new EndResponseBuilder();
      incomingEndResponse = new EndResponseBuilder();
      certificates = new CertificateList();

      localSsid = "";
      localPassword = "";
      transferState = 0;
    }

    /// <summary>
    /// Step 0 only calls Xu inside RunStep and returns, without the XI/XW pair the other steps use.
    /// </summary>
    public override void Start()
    {
      ProcessStep(0);
    }

    /// <summary>
    /// Set/Get the specified feature.
    /// </summary>
    /// <remarks>
    /// If key does not specify a feature, this method passes the
    /// request on to the base class.  If key is not recognized by
    /// the base class, then an error is generated.
    /// </remarks>
    /// <param name="key">Feature to get or set.</param>
    protected internal override string ReadWriteProperty(EdiSettingKey key)
    {
      // Each branch matches one setting name; when key.x() is true it returns the current value,
      // otherwise it stores the value read from key and falls through to the final return "".
      if (key.D("SFIDFormat")) {
        if (key.x()) {
          // Letters U, T, F and V stand for formats 0, 1, 2 and 3; a write with any other letter
          // leaves fileFormat unchanged.
          switch (fileFormat)
          {
            case 0: return "U";
            case 1: return "T";
            case 2: return "F";
            case 3: return "V";
          }
        }
        String str = key.w();          
        if (str.Equals("U")) { SetFileFormat(0); }
        else if (str.Equals("T")) { SetFileFormat(1); }
        else if (str.Equals("V")) { SetFileFormat(3); }
        else if (str.Equals("F")) { SetFileFormat(2); }
      } else if (key.D("RestartSupported")) {
        if (key.x()) { return localCapabilities.D(); }
        localCapabilities.r(key.w());
      } else if (key.D("RestartPosition")) {
        if (key.x()) { return restartPosition.ToString(); }
        restartPosition = key.D();
      } else if (key.D("MaxRecordSize")) {
        if (key.x()) { return maxRecordSize.ToString(); }
        maxRecordSize = key.D();
      } else if (key.D("RecordCount")) {
        if (key.x()) { return recordCount.ToString(); }
        recordCount = key.D();
      } else if (key.D("CreditCount")) {
        if (key.x()) { return GetCreditCount().ToString(); }
        SetCreditCount(key.D());
      } else if (key.D("FileDescription")) {
        if (key.x()) { return fileDescription; }
        fileDescription = key.n();
      } else if (key.D("TempPath")) {
        if (key.x()) { return tempPath; }
        tempPath = key.n();
      } else if (key.D("TrustedCertsData")) {
        if (key.x()) { return trustedCertsData; }
        trustedCertsData = key.n();
      } else if (key.D("EncodeFile")) {
        // Reads the named file, runs it through EncodeStream with toFile set so the result lands
        // in a .processed file, and returns encodedFileName; the input stream is closed in finally
        // and close failures are ignored.
        if (!(key.x()))
        {
          String str = key.n();
          ByteSource xgStream = null;

          try {
            xgStream = new ReadableFile(str);
            EncodeStream(xgStream, str, true);
          } catch (Exception e) {
            // Any failure, including a missing certificate, is rethrown as code 679 with the inner
            // message appended.
            throw new CodecException(679, "Error encoding file: " + CodecException.D(e));
          } finally {
            if (xgStream != null) {
              try {
                xgStream.XA();
              } catch (Exception) {
              }
              xgStream = null;
            }
          }
          return encodedFileName;
        }
      } else if (key.D("DecodeFile")) {
        // Decodes the named file in place: the same path is both the source and the target handed
        // to DecodeFile.
        if (!(key.x()))
        {
          String str = key.n();
          return DecodeFile(str, str);
        }
      } else if (key.D("ConnectionType")) {
        if (key.x()) { return localCapabilities.i().ToString(); }
        localCapabilities.K(key.D());
      } else if (key.D("ReceivedConnectionType")) {
        if (key.x()) { return remoteCapabilities.i().ToString(); }
        remoteCapabilities.K(key.D());
      } else if (key.D("FriendlyLogFormat")) {
        if (key.x()) { return (friendlyLogFormat ? "True" : "False"); }
        friendlyLogFormat = key.f();
      } else if (key.D("DeleteOnError")) {
        if (key.x()) { return (deleteOnError ? "True" : "False"); }
        deleteOnError = key.f();
      } else if (key.D("FollowRedirects")) {
        if (key.x()) { return followRedirects.ToString(); }
        followRedirects = key.D();
      } else if ((key.D("CertificateType"))) {
        if (key.x()) { return GetCertificateType().ToString(); }
        SetCertificateType(key.D());
      } else if (key.D("RecipientCertificateType")) {
        if (key.x()) { return GetRecipientCertificateType().ToString(); }
        SetRecipientCertificateType(key.D());
      } else if (key.D("FailOnUntrustedCert")) {
        if (key.x()) { return failOnUntrustedCert ? "True" : "False"; }
        failOnUntrustedCert = key.f();
      } else if (key.D("AllowRouting")) {
        if (key.x()) { return allowRouting ? "True" : "False"; }
        allowRouting = key.f();
      } else if (key.D("AcceptAnySFIDCode")) {
        if (key.x()) { return acceptAnySfid ? "True" : "False"; }
        acceptAnySfid = key.f();
      } else if (key.D("VirtualFileDateFormat")) {
        if (key.x()) { return virtualFileDateFormat; }
        virtualFileDateFormat = key.w();
      } else if (key.D("ChangeDirection") && key.x()) {
        SendChangeDirection();
      } else if (key.D("SignNERPCreator")) {
        if (key.x()) { return HasOutgoingErp() ? "True" : "False"; }
        SetSignErpCreator(key.f());
      } else if (key.D("FireEndResponseOnSend")) {
        if (key.x()) { return fireEndResponseOnSend ? "True" : "False"; }
        fireEndResponseOnSend = key.f();
      } else if (key.D("DisconnectAfterEndSession")) {
        if (key.x()) { return disconnectAfterEndSession ? "True" : "False"; }
        disconnectAfterEndSession = key.f();
      } else if (key.D("EnforceProtocolVersion")) {
        if (key.x()) { return enforceProtocolVersion ? "True" : "False"; }
        enforceProtocolVersion = key.f();
      } else if (key.D("ExchangeBufferSize")) {
        if (key.x()) { return localCapabilities.o().ToString(); }
        localCapabilities.n(key.D());
      } else if (key.D("ExchangeCertStoreType")) {
        if (key.x()) { return exchangeCertStoreType.ToString(); }
        exchangeCertStoreType = key.D();
      } else if (key.D("ExchangeCertSubject")) {
        if (key.x()) { return exchangeCertSubject; }
        exchangeCertSubject = key.w();
      } else if (key.D("ReceivedFileDescription") && key.x()) {
        return incomingFileHeader.i();
      } else if (key.D("ReceivedFileEncryptionAlg") && key.x()) {
        return incomingFileHeader.DR().ToString();
      } else if (key.D("ReceivedFileNameFormat")) {
        if (key.x()) { return receivedFileNameFormat; }
        receivedFileNameFormat = key.w();
      } else if (key.D("ReceivedFileName") && key.x()) {
        // Reports element 0 of receivedFileNames, which a RaiseFileQuery handler may have
        // replaced.
        return (receivedFileNames.Length == 0 ? "" : receivedFileNames[0]);
      } else if (key.D("SendingFileDateTime")) {
        if (key.x()) { return sendingFileDateTime; }
        sendingFileDateTime = key.w();
      } else if (key.D("ReceivedFileDateTime") && key.x()) {
        // Built by joining two parts of the incoming header, K() followed by q(), with no
        // separator added.
        return incomingFileHeader.K() + incomingFileHeader.q();
      } else if (key.D("SendCDAfterEFPA")) {
        if (key.x()) { return sendCdAfterEfpa.ToString(); }
        sendCdAfterEfpa = key.f();
      } else if (key.D("Retry")) {
        if (key.x()) { return retry.ToString(); }
        retry = key.f();
      } else if (key.D("AllowRetry")) {
        if (key.x()) { return allowRetry.ToString(); }
        allowRetry = key.f();
      } else if (key.D("OutgoingERPReasonCode")) {
        if (key.x()) { return outgoingEndResponse.e().ToString(); }
        // The read path above uses outgoingEndResponse without this null check, so the check only
        // guards the write.
        if (outgoingEndResponse != null) {
          outgoingEndResponse.r(key.D());
        }
      } else if (key.D("OutgoingERPReasonText")) {
        if (key.x()) { return outgoingEndResponse.U(); }
        if (outgoingEndResponse != null) {
          outgoingEndResponse.a(key.w());
        }
      } else if (key.D("ReceiptHashAlgorithm")) {
        if (key.x()) { return GetReceiptHashAlgorithm().ToString(); }
        SetReceiptHashAlgorithm(key.D());
      } else if (key.D("FileHashAlgorithm")) {
        if (key.x()) { return GetFileHashAlgorithm().ToString(); }
        SetFileHashAlgorithm(key.D());
      } else {
        // Names not handled here go to the base class, which raises an error for names it also
        // does not know.
        return base.ReadWriteProperty(key);
      }
      // Write branches and read-only names requested in the other mode return "".
      return "";
    }

    public void ProcessStep(int step)
    {
      RunStep(step);
    }

    /// <summary>
    /// Runs one public step while holding hpi; step 2 opens the session, 19 sends a file, 20 turns
    /// the direction for receiving, 21 sends an end response. Errors from the step reach AS, and
    /// the hpf handling and XW run afterwards in order.
    /// </summary>
    private void RunStep(int step)
    {
      // Saved so the finally block can restore it after nested ProcessStep calls change
      // currentOperation.
      int xgPreviousOperation = currentOperation;

      // Steps run under hpi, the same object WaitForAck locks and OnDataReceived passes to
      // FileOps.D.
      lock(hpi) {
        if (step == 0)
        {
          Xu();
          return;
        }

        XI();

        // Any step other than 2 on a session where cO() is false first runs step 2 recursively;
        // for example ProcessStep(19) on a fresh session opens the session before sending the
        // file.
        if ((step != 2) && !(cO()))
        {
          ProcessStep(2);
        }
        else
        {
          currentOperation = step;
        }

        try
        {
          switch (step)
          {
            case 2:
              // When cO() is false, cB() is called and this side takes the speaker role;
              // WaitForAck then takes the remote's first packet before the 88 packet built from
              // localCapabilities is sent and its answer passed to HandleResponse.
              if (!(cO()))
              {
                cB();
                isSpeaker = true;
              }

              WaitForAck();
              SendPacketAndWait(88);

              // A 74 packet follows only at version 3 with secure authentication on both sides, as
              // checked by IsSecureAuthActive.
              if (!IsSecureAuthActive()) { break; }

              SendPacketAndWait(74);
              break;

            case 19:
              // Set before the start-file packet so an end-session packet arriving during the
              // transfer is handled by OnDataReceived.
              transferActive = true;

              BuildStartFileHeader();
              SendPacket(72, false);
              WaitForAck();
              // 50 accepts the file and starts SendFileData; 51 rejects it and
              // ProcessStartFileNegative throws; any other reply goes through HandleResponse.
              switch (packet[0])
              {
                case 50:
                  ProcessStartFilePositive();
                  SendFileData();
                  break;

                case 51:
                  ProcessStartFileNegative();
                  ProcessStep(19);
                  break;

                default:
                  HandleResponse();
                  break;
              }
              break;

            case 20:
              transferActive = true;
              // The speaker hands the turn over with a 82 packet and waits for the answer; if
              // still connected and the last packet is not 82, receiving stays set for
              // ReceiveFiles to wait on, otherwise it is cleared.
              if (isSpeaker) { SendPacketAndWait(82); }
              if ((cO()) && (packet[0] != 82))
              {
                break;
              }

              receiving = false;
              break;

            case 21:
              // Calls XF until this side holds the turn again, since an end response may only go
              // out from the speaker.
              while (!(isSpeaker))
              {
                XF();
              }

              // A nonzero reason code on outgoingEndResponse sends the negative form (78) instead
              // of the positive one (69).
              if (outgoingEndResponse.e() != 0)
              {
                SendPacket(78, false);
              }
              else
              {
                SendPacket(69, false);
              }

              // The end-response event fires with direction 1 for responses this side sends, the
              // same handler ProcessEndToEndResponse uses with direction 0.
              if (fireEndResponseOnSend) {
                RaiseIncomingFile(outgoingEndResponse.x(), outgoingEndResponse.G(virtualFileDateFormat), outgoingEndResponse.m(), outgoingEndResponse.D(), outgoingEndResponse.f(), outgoingEndResponse.e(), outgoingEndResponse.U(), new String[] { outgoingEndResponse.i() }, outgoingEndResponse.o(), 1);
              }
              break;
          }
        }
        catch (CodecException ex)
        {
          // Clearing transferActive stops OnDataReceived from treating later end-session packets
          // as part of this transfer; AS receives the exception instead of it leaving ProcessStep.
          transferActive = false;
          AS(ex);
        }

        try
        {
          // For a non-null hpf whose D() is 201, the code ProcessEndSession uses for reason 09,
          // r(false, true) runs first with any CodecException from it swallowed; p() then runs for
          // every non-null hpf.
          if (hpf != null)
          {
            if (hpf.D() == 201)
            {
              try
              {
                r(false, true);
              }
              catch (CodecException)
              {
              }
            }
            p();
          }
        }
        finally
        {
          // In finally so the previous operation is restored and XW runs even when p() throws.
          currentOperation = xgPreviousOperation;
          XW();
        }
      }
    }

    /**
    Waits for data from the server to be received.  Called
    when waiting for the server to respond.
    */
    protected internal void WaitForAck()
    {
      // Sets the flag before the lock is taken, so a packet finished by OnDataReceived in between
      // still clears it and the loop below ends at once.
      waitingForResponse = true;
      NV(true);
      OX(0);

      lock(hpi) {
        try
        {
          while (waitingForResponse)
          {
            // A dropped connection fails with code 1120 instead of leaving the loop calling XF
            // forever.
            if (!(cO()))
            {
              throw new CodecException(1120, "Connection dropped by remote host.");
            }
            XF();
          }
        }
        finally
        {
          // Cleared in finally so the flag never stays set after an exception out of XF.
          waitingForResponse = false;
          FileOps.D(hpi);
        }
      }
    }

    /**
    Sets the data to be sent by the client.
    */
    private void SendRaw(byte[] data)
    {
      // Used for packets built outside SendPacket, such as the data, credit and authentication
      // packets; it still passes through LogPacket with direction 0.
      s(data);
      LogPacket(0, data);
    }

    /**
    Initial fetching at the start of a transfer.  Dispatches the appropriate
    method based upon the type of packet received.
    */
    private void HandleResponse()
    {
      switch (packet[0])
      {
        case 72:
          // A start file while speaking or already inside ReceiveFiles goes to ProcessStartFile;
          // otherwise ReceiveFiles is entered, and its first pass calls back here with receiving
          // set.
          if (isSpeaker || receiving)
          {
            ProcessStartFile();
          }
          else
          {
            ReceiveFiles();
          }
          break;

        case 50:
          ProcessStartFilePositive();
          break;

        case 51:
          ProcessStartFileNegative();
          break;

        case 52:
          ProcessEndFilePositive();
          break;

        case 53:
          // A negative end-file answer closes the session, with an end-session packet first when
          // this side speaks, before ProcessEndFileNegative throws its reason.
          if (cO())
          {
            if (isSpeaker) { SendPacket(70, false); }
            Disconnect();
          }

          ProcessEndFileNegative();
          break;

        case 65:
          ProcessAuthChallenge();
          break;

        // Each end response is followed by AwaitNextFile, which asks for the next file with a 80
        // packet.
        case 69:
          ProcessEndToEndResponse();
          AwaitNextFile();
          break;

        case 74:
          // Answers a 74 packet by challenging the remote: 20 bytes filled by CryptoFactory.Z are
          // enveloped for remoteAuthenticationCertificate with the cipher chosen by
          // encryptionAlgorithm, and the remote must return them unchanged.
          byte[] challenge = new byte[20];
          CryptoFactory.Z(challenge);

          CmsMessage baXBuffer = new CmsMessage(new OftpCmsAdapter(this), new object());
          baXBuffer.qm(false);
          baXBuffer.FX("IncludeHeaders=false");
          baXBuffer.FX("IncludeInternalHeaders=false");
          baXBuffer.qi(challenge);
          baXBuffer.gA().Add(remoteAuthenticationCertificate);

          switch (encryptionAlgorithm) {
          case 0: baXBuffer.i("3DES"); break;
          case 1: baXBuffer.i("AESCBC256"); break;
          }

          baXBuffer.D();
          byte[] encrypted = baXBuffer.ND();

          PacketBuilder builder = new PacketBuilder(true);
          builder.f("A");
          // The CMS length goes in two bytes, high byte first; a 300-byte envelope gives 0x01 then
          // 0x2C, the layout ProcessAuthChallenge reads back with PacketBuilder.D.
          builder.o((encrypted.Length >> 8) & 0xFF);
          builder.o(encrypted.Length & 0xFF);
          builder.y(encrypted);
          builder.o();

          SendRaw(builder.D());
          WaitForAck();

          // An end-session reply is parsed by ProcessEndSession, which throws for known codes; any
          // reply other than 83 fails with code 671.
          if (packet[0] == 70)
          {
            ProcessEndSession();
            break;
          }

          if (packet[0] != 83)
          {
            throw new CodecException(671, "Authentication failed: Incorrect response packet type (" + PacketHelper.r(packet[0]) + ").");
          }

          // Bytes 1 to 20 of the 83 reply must equal the challenge exactly; a mismatch fails with
          // code 671.
          if (ByteComparer.n(ByteArrayHelper.K(packet, 1, 20), challenge))
          {
            break;
          }

          throw new CodecException(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");

        case 78:
          ProcessNegativeEndResponse();
          AwaitNextFile();
          break;

        case 88:
          ProcessStartSession();
          break;

        case 70:
          // Disconnects before parsing, so the connection is already closed when ProcessEndSession
          // throws the remote's reason.
          Disconnect();

          ProcessEndSession();
          break;
      }
    }

    /// <summary>
    /// Sends a 80 packet after an end response and waits; a start-file reply enters ReceiveFiles,
    /// any other reply is dispatched through HandleResponse, which may recurse back here on a
    /// further end response.
    /// </summary>
    private void AwaitNextFile()
    {
      SendPacket(80, false);
      WaitForAck();

      if (packet[0] == 72)
      {
        ReceiveFiles();
        return;
      }

      HandleResponse();
    }

    /// <summary>
    /// Loops over incoming files: the first pass handles the start-file packet already in packet,
    /// later passes turn the direction through step 20, and each file is waited for until receiving
    /// clears.
    /// </summary>
    private void ReceiveFiles()
    {
      bool xgFirst = true;

      while (true)
      {
        receiving = true;
        fileReceived = false;

        if (xgFirst)
        {
          HandleResponse();
          xgFirst = false;
        }
        else
        {
          ProcessStep(20);
        }

        while (receiving)
        {
          XF();
        }

        // No completed file means it was rejected or the session ended, so the loop stops.
        if (!(fileReceived))
        {
          break;
        }

        // Acknowledges the completed file with a 52 packet whose Y/N flag follows sendReceipt,
        // which the RaiseFileProgress handler in ProcessEndFile may have changed.
        SendPacketAndWait(52);
        if (sendReceipt)
        {
          // The end response is filled from the just-received file header before step 21 sends it.
          outgoingEndResponse.D(incomingFileHeader);
          ProcessStep(21);

          WaitForAck();

          // The remote taking back the turn with a 82 packet ends the loop; any other reply starts
          // another pass.
          if (packet[0] == 82)
          {
            break;
          }
        }
        else
        {
          // Without a receipt, the loop ends on a change-direction or end-session reply.
          if ((packet[0] == 82) || (packet[0] == 70))
          {
            break;
          }
        }
      }
    }

    private void ToggleDirection()
    {
      // Runs for every 82 packet LogPacket sees, sent or received; a turn taken after an end
      // response (state 7) moves transferState back to 2.
      isSpeaker = !(isSpeaker);
      if (transferState == 7)
      {
        transferState = 2;
      }
    }

    private bool UsesCompression()
    {
      // Compression, secure authentication, signed receipts, signing, encryption and any security
      // all require protocolVersion 3 or higher, so on older versions these checks are false
      // whatever the settings.
      return ((compressed) && (protocolVersion >= 3));
    }

    private bool IsSecureAuthActive()
    {
      return ((UsesSecureAuth()) && (protocolVersion >= 3));
    }

    private bool IsSignedReceiptRequested()
    {
      return ((signedReceipt) && (protocolVersion >= 3));
    }

    private bool UsesSigning()
    {
      return (((securityLevel == 2) || (securityLevel == 3)) && (protocolVersion >= 3));
    }

    private bool UsesEncryption()
    {
      return (((securityLevel == 1) || (securityLevel == 3)) && (protocolVersion >= 3));
    }

    private bool IsRoutedTransfer()
    {
      // A transfer counts as routed when routing is allowed and the SFID in localCapabilities
      // differs from localSfid; routed data is then forwarded without encoding, decoding or
      // receipt hashing.
      return ((allowRouting) && (GetSfid().Equals(GetLocalSfid()) == false));
    }

    private bool UsesSecurity()
    {
      return ((securityLevel != 0) && (protocolVersion >= 3));
    }

    /*
    * Returns the size of the file which is about to be sent.   The size is in KB.
    */
    private int GetSendingFileSizeKb()
    {
      // Integer division truncates to whole KB: 1500 bytes gives 1 and 500 bytes gives 0, and
      // BuildStartFileHeader adds 1 to either. Failures raise error 688 and report 0 rather than
      // stopping the send.
      int xgSize;

      if (j != null) {
        try {
          // When j is set it is measured with Xd() instead of the file at sendingFile, matching
          // SendFileData, which reads j when it is set.
          xgSize = j.Xd() / 1024;
        }
        catch (Exception ex) {
          RaiseError(688, "Failed to get the size of upload stream.(" + CodecException.D(ex) + ")");
          xgSize = 0;
        }
      } else {
        try {
          xgSize = (int)(new PathHelper(sendingFile).T() / 1024);
        }
        catch (Exception ex) {
          RaiseError(688, "Failed to get the size of sending file.(" + CodecException.D(ex) + ")");
          xgSize = 0;
        }
      }

      return xgSize;
    }

    /* Creates the command exchange buffer to be sent to the other party.
    */
    private void BuildStartFileHeader()
    {
      // Fills outgoingFileHeader from the current settings before step 19 sends it as a 72 packet;
      // version 3 adds sizes, security, cipher suite, compression, signed-receipt flag and
      // description, older versions only size and restart position.
      outgoingFileHeader.D();
      outgoingFileHeader.m(virtualFileName);
      outgoingFileHeader.s(fileDateTime, protocolVersion);
      outgoingFileHeader.b(localSfid);
      outgoingFileHeader.U(remoteSfid);
      // Secured or compressed data is declared as format 0 (the U letter in ReadWriteProperty),
      // and the record size is computed with the same flag so it matches the chunking in
      // SendFileData.
      outgoingFileHeader.n(((UsesSecurity()) || (UsesCompression())) ? 0 : fileFormat );
      outgoingFileHeader.T(PacketHelper.D(fileFormat, UsesCompression() || UsesSecurity(), maxRecordSize));

      if (sendingFileDateTime.Length > 0)
      {
        outgoingFileHeader.r(sendingFileDateTime, protocolVersion);
      }

      if (protocolVersion == 3)
      {
        // GetSendingFileSizeKb runs twice and may raise its error event twice; both fields get the
        // same size plus one, so an empty file reports 1.
        outgoingFileHeader.r(GetSendingFileSizeKb() + 1);
        outgoingFileHeader.a(GetSendingFileSizeKb() + 1);
        outgoingFileHeader.o(restartPosition);
        outgoingFileHeader.J(securityLevel);

        if (UsesSecurity() || IsSignedReceiptRequested())
        {
          // Cipher suite numbers combine cipher and hash: with 3DES (0) hashes 0, 1, 2 give 1, 3,
          // 5; with AES (1) they give 2, 4, 6. A hash value outside 0..2 fails with code 682.
          switch (encryptionAlgorithm)
          {
          case 0:
            if (receiptHashAlgorithm == 0) { outgoingFileHeader.G(1); break; }
            if (receiptHashAlgorithm == 1) { outgoingFileHeader.G(3); break; }
            if (receiptHashAlgorithm == 2) { outgoingFileHeader.G(5); break; }
            throw new CodecException(682, "Invalid receipt hash algorithm.");

          case 1:
            if (receiptHashAlgorithm == 0) { outgoingFileHeader.G(2); break; }
            if (receiptHashAlgorithm == 1) { outgoingFileHeader.G(4); break; }
            if (receiptHashAlgorithm == 2) { outgoingFileHeader.G(6); break; }
            throw new CodecException(682, "Invalid receipt hash algorithm.");
          }
        }
        else
        {
          // 0 is sent when neither security nor a signed receipt is in use.
          outgoingFileHeader.G(0);
        }

        outgoingFileHeader.Z((UsesCompression() ? 1 : 0));

        if (((UsesSecurity()) || (UsesCompression())))
        {
          // Secured or compressed data also sets mk(1) alongside the format-0 declaration above.
          outgoingFileHeader.mk(1);
        }
        else
        {
          outgoingFileHeader.mk(0);
        }

        outgoingFileHeader.p((IsSignedReceiptRequested() ? "Y" : "N"));
        outgoingFileHeader.v(fileDescription);
      }
      else
      {
        outgoingFileHeader.r(GetSendingFileSizeKb() + 1);
        outgoingFileHeader.o(restartPosition);
      }
    }

    private ByteSource PrepareOutgoingStream(ByteSource stream)
    {
      // Routed transfers go out as they are; others go through EncodeStream without toFile, which
      // leaves processedFilePath pointing at the temp file to delete after sending.
      if (IsRoutedTransfer() == true)
      {
        return stream;
      }

      return EncodeStream(stream, "", false);
    }

		// Signs, compresses, encrypts or encodes file being sent.
    private ByteSource EncodeStream(ByteSource xgStreamIn, string xgEncodedFileName, bool xgToFile)
    {
      // xgTempFile1 is the base temp name each stage adds its suffix to; xgTempFile2 tracks the
      // latest intermediate, so each stage deletes the previous one once its own output exists.
      string xgTempFile1 = "";
      string xgTempFile2 = "";

      if ((((UsesSecurity()) || (UsesCompression()))))
      {
        // A base name is made only when some stage will run; with no signing, compression or
        // encryption the input stream comes back unchanged and processedFilePath is set to "".
        xgTempFile1 = PacketHelper.J(tempPath, xgEncodedFileName, hpi);
      }

      // Signing
      if (UsesSigning())
      {
        // Signing without signingCertificate fails with code 686 before any output file is
        // created.
        if (signingCertificate == null) { throw new CodecException(686, "No certificate was specified."); }

        WritableFile xgOutStream;
        xgOutStream = new WritableFile(xgTempFile1 + ".signed");

        CmsMessage baSigner = new CmsMessage(new OftpCmsAdapter(this), new object());
        baSigner.qb(GetHashAlgorithmName(fileHashAlgorithm));
        baSigner.qm(false);
        baSigner.FX("IncludeHeaders=false");
        baSigner.FX("IncludeInternalHeaders=false");
        baSigner.a(false);
        baSigner.K(signingCertificate);
        baSigner.b(xgStreamIn);
        baSigner.m(xgOutStream);
        baSigner.y();

        // Both streams are closed before the new file is reopened as input for the next stage.
        xgStreamIn.XA();
        xgOutStream.XA();

        if (xgTempFile2.Length > 0) { new PathHelper(xgTempFile2).f(); }

        xgTempFile2 = xgTempFile1 + ".signed";
        xgStreamIn = new ReadableFile(xgTempFile2);
      }

      // Compressing
      if (UsesCompression())
      {
        ByteSource xgOutStream = new WritableFile(xgTempFile1 + ".compressed");
        // The input is wrapped in CompressionStream and copied in 64 KB blocks until WX returns 0
        // or less.
        xgStreamIn = new CompressionStream(xgStreamIn, "", null);

        int xgZRead = 0;
        byte[] xgBytes = new Byte[65536];
        while ((xgZRead = xgStreamIn.WX(xgBytes, 0, xgBytes.Length)) > 0) {
          xgOutStream.WH(xgBytes, 0, xgZRead);
        }

        xgStreamIn.XA();
        xgOutStream.XA();

        if (xgTempFile2.Length > 0) { new PathHelper(xgTempFile2).f(); }

        xgTempFile2 = xgTempFile1 + ".compressed";
        xgStreamIn = new ReadableFile(xgTempFile2);
      }

      // Encryption
      if (UsesEncryption())
      {
        // At least one of the two certificates is needed; when both are set, both are added
        // through gA() for the same envelope.
        if (encryptionCertificate == null && additionalEncryptionCertificate == null)
        {
          throw new CodecException(685, "No certificate was specified.");
        }

        WritableFile xgOutStream;
        xgOutStream = new WritableFile(xgTempFile1 + ".encrypted");
        CmsMessage baEnc = new CmsMessage(new OftpCmsAdapter(this), new object());
        baEnc.qm(false);
        baEnc.FX("IncludeHeaders=false");
        baEnc.FX("IncludeInternalHeaders=false");
        baEnc.b(xgStreamIn);
        baEnc.m(xgOutStream);

        if (encryptionCertificate != null){
          baEnc.gA().Add(encryptionCertificate);
        }
        if (additionalEncryptionCertificate != null){
          baEnc.gA().Add(additionalEncryptionCertificate);
        }

        switch (encryptionAlgorithm) {
        case 0: baEnc.i("3DES"); break;
        case 1: baEnc.i("AESCBC256"); break;
        }

        baEnc.D();

        xgStreamIn.XA();
        xgOutStream.XA();

        if (xgTempFile2.Length > 0) { new PathHelper(xgTempFile2).f(); }

        xgTempFile2 = xgTempFile1 + ".encrypted";
        xgStreamIn = new ReadableFile(xgTempFile2);
      }

      if (xgToFile)
      {
        xgStreamIn.XA();
        PathHelper xgTempFile = new PathHelper(xgTempFile2);
        FileOps.J(xgTempFile2, Path.Combine(xgTempFile.s(), xgEncodedFileName + ".processed"));

        encodedFileName = xgTempFile.qr();
        xgStreamIn = null;
      }
      else
      {
        processedFilePath = xgTempFile2;
      }

      return xgStreamIn;
    }

    /// <summary>
    /// Sends the current file as data packets after a positive start-file answer, waits for credit
    /// every GetCreditCount() packets, then sends the 84 packet carrying record and byte counts and
    /// handles the answer.
    /// </summary>
    private void SendFileData()
    {
      bytesSent = 0;

      // The file date-time string is passed to every send event under the name xgStartPosition.
      string xgStartPosition = GetFileDateTime();
      RaiseFileSending(0, new String[] { sendingFile }, virtualFileName, xgStartPosition, outgoingFileHeader.o(), outgoingFileHeader.x());

      // j is read when set; otherwise sendingFile is opened here.
      ByteSource xgStreamIn = j;
      try {
        if (xgStreamIn == null) {
          xgStreamIn = new ReadableFile(sendingFile);
        }

        // For a signed receipt on a non-routed transfer, outgoingFileHeader.DK() runs before the
        // data, mX() gets every subrecord's bytes and DP() runs in finally, in that order.
        if (IsSignedReceiptRequested() == true)
        {
          if (IsRoutedTransfer() == false)
          {
            outgoingFileHeader.DK();
          }
        }

        // Cleared so a path left by an earlier file is never deleted or reported for this one.
        processedFilePath = "";

        xgStreamIn = PrepareOutgoingStream(xgStreamIn);

        // Progress events name the processed temp file when one exists, otherwise the original
        // file.
        string xgReportedName = ((processedFilePath.Length > 0) ? processedFilePath : sendingFile);

        int xgResp = 1;
        int xgRead = 0;
        bytesSent = recordCount = 0;

        // Same calculation as the header's record size; 0 means no fixed records, and then 4 KB
        // reads are used.
        int xgRecordSize = PacketHelper.D(fileFormat, ((UsesCompression()) || (UsesSecurity())), maxRecordSize);
        byte[] xgBytes = ((xgRecordSize > 0) ? new Byte[xgRecordSize] : new Byte[4096]);

        xgStreamIn = new ChunkReader(xgStreamIn);

        PacketBuilder builder = new PacketBuilder(true);
        builder.f("D");
        while ((xgRead = ((ChunkReader)xgStreamIn).Oc(xgBytes)) >= 0)
        {
          int xgPos = 0;
          // Read again for each chunk, so a buffer size lowered by ProcessStartSession applies
          // here.
          int xgExchangeSize = localCapabilities.o();

          bytesSent += xgRead;

          while (xgPos < xgRead)
          {
            // Subrecords hold at most 63 bytes and must leave one byte for their header: with a
            // 128-byte buffer and a 100-byte chunk, the first takes 63 bytes (builder length 65)
            // and the next min(63, 37, 128 − 66) = 37.
            int amt = Math.Min(63, (xgRead - xgPos));
            amt = Math.Min(amt, (xgExchangeSize - (builder.y() + 1)));

            // With fixed records, the subrecord ending the chunk closes a record and is counted;
            // with size 0 the flag is set only on the last subrecord of the last chunk, when the
            // reader's G() is false.
            bool xgEndFlag = (xgRecordSize != 0 && (xgPos + amt) >= xgRead);
            if (xgEndFlag)
            {
              ++recordCount;
            }
            if (xgRecordSize == 0)
            {
              xgEndFlag = ((xgPos + amt) >= xgRead && !((ChunkReader)xgStreamIn).G());
            }

            builder.T(BuildSubrecordHeader(xgEndFlag, false, amt));
            
            if (IsSignedReceiptRequested() == true)
            {
              if (IsRoutedTransfer() == false)
              {
                outgoingFileHeader.mX(ByteArrayHelper.K(xgBytes, xgPos, amt));
              }
            }

            builder.s(xgBytes, xgPos, amt);
            xgPos += amt;

            // A full buffer is closed with o() and sent under hpi, and the bytes still left in
            // this chunk are subtracted from the progress count.
            if (builder.y() >= xgExchangeSize)
            {
              builder.o();
              lock(hpi) {
                SendRaw(builder.D());              
              }

              int xgToAcknowledge = (xgRead - xgPos);
              RaiseFileSent(0, xgReportedName, virtualFileName, xgStartPosition, outgoingFileHeader.o(), outgoingFileHeader.x(), bytesSent - xgToAcknowledge, ProtocolBase.N);

              // Credit window: with a credit count of 5, packets 1 to 4 only increment xgResp and
              // the fifth waits for the receiver before the count restarts at 1.
              if (xgResp == GetCreditCount()) {
                WaitForAck();
                xgResp = 1;
              } else {
                ++xgResp;
              }

              builder = new PacketBuilder(true);
              builder.f("D");
            }
          }
        }

        // A builder longer than its one command byte still holds data, so a final short packet is
        // sent and counted against the credit window the same way.
        if (builder.y() > 1)
        {
          builder.o();
          SendRaw(builder.D());

          RaiseFileSent(0, xgReportedName, virtualFileName, xgStartPosition, outgoingFileHeader.o(), outgoingFileHeader.x(), bytesSent, ProtocolBase.N);

          if (xgResp == GetCreditCount()) {
            WaitForAck();
            xgResp = 1;
          } else {
            ++xgResp;
          }
        }

        XF();
      }
      catch (Exception ex)
      {
        // Any failure in reading, encoding or sending is rethrown as code 679.
        throw new CodecException(679, "Error sending files specified: " + CodecException.D(ex));
      }
      finally
      {
        // The stream is closed and the processed temp file deleted only when coo is true;
        // IOExceptions during this cleanup are ignored.
        if ((xgStreamIn != null) && (coo == true)) {
          try {
            xgStreamIn.XA();
            if (((ProtocolBase)this).C(processedFilePath) > 0)
            {
              new PathHelper(processedFilePath).f();
            }
          } catch (IOException) {
          }

          xgStreamIn = null;
        }

        if (IsSignedReceiptRequested() == true)
        {
          if (IsRoutedTransfer() == false)
          {
            outgoingFileHeader.DP();
          }
        }
      }
      // The accept array passed here is not read back after the event.
      RaiseFileProgress(0, sendingFile, virtualFileName, xgStartPosition, outgoingFileHeader.o(), outgoingFileHeader.x(), 0, "", bytesSent, outgoingFileHeader.Z(), new Boolean[] { true });

      // The 84 packet carries recordCount and bytesSent, and its answer, normally a 52 or 53
      // packet, goes through HandleResponse.
      SendPacketAndWait(84);
    }

    private byte BuildSubrecordHeader(bool endOfRecord, bool compressedFlag, int length)
    {
      // Bit 0x80 marks end of record, 0x40 compression, the low six bits the length; end set with
      // 40 bytes gives 0x80 + 40 = 168 (0xA8), and GetSubrecordLength reads 40 back.
      return (byte)(((0 + (endOfRecord ? 0x80 : 0)) + (compressedFlag ? 0x40 : 0)) + (length & 0x3F));
    }

    private void SendPacketAndWait(int packetType)
    {
      SendPacket(packetType, true);
    }

    /// <summary>
    /// Builds one command packet from the current session fields, sends it through DD and logs it;
    /// with wait set it then blocks in WaitForAck and passes the answer to HandleResponse.
    /// </summary>
    private void SendPacket(int packetType, bool wait)
    {
      // A negative end response (78) is refused below version 2 with code 688 before anything is
      // built.
      if ((packetType == 78) && (protocolVersion < 2))
      {
        throw new CodecException(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
      }

      PacketBuilder builder = new PacketBuilder(true);

      try
      {
        switch (packetType)
        {
          case 88:
            localCapabilities.U(builder);
            break;

          case 72:
            outgoingFileHeader.K(builder, protocolVersion);
            break;

          case 82:
            builder.f("R");
            break;

          case 67:
            builder.f("C");
            builder.f("", 2, "Reserved");
            break;

          case 50:
            // The numeric field after the "2" command differs by version: p(0, 17, "") at version
            // 3, p(0, 9, "") before, the same widths the 84 packet uses for its record count.
            if (protocolVersion == 3)
            {
              builder.f("2");
              builder.p(0, 17, "");
            }
            else
            {
              builder.f("2");
              builder.p(0, 9, "");
            }
            break;

          case 51:
            // Reason code, retry flag from allowRetry, and at version 3 the reason text preceded
            // by its length in three places.
            builder.f("3");
            builder.f(answerReasonCode);
            builder.f(allowRetry ? "Y" : "N");

            if (protocolVersion == 3)
            {
              builder.p(answerReasonText.Length, 3, "Answer Reason Length");
              builder.f(answerReasonText);
            }
            break;

          case 53:
            builder.f("5");
            builder.p(99, 2, "");
            break;

          case 52:
            builder.f("4");
            builder.f(sendReceipt ? "Y" : "N");
            // A receipt-less positive end file moves transferState to 2 at once, since no end
            // response will follow.
            if (sendReceipt == false) { transferState = 2; }
            break;

          case 84:
            if (protocolVersion == 3)
            {
              builder.f("T");
              builder.p(recordCount, 17, "");
              builder.p(bytesSent, 17, "Total Sent");
            }
            else
            {
              builder.f("T");
              builder.p(recordCount, 9, "");
              builder.p(bytesSent, 12, "Total Sent");
            }
            break;

          case 80:
            builder.f("P");
            break;

          case 70:
            errorPacket.L(builder, protocolVersion);
            // errorPacket.C() runs after the packet is written, so the reason set for this end
            // session does not carry over.
            errorPacket.C();
            break;

          case 69:
            // The receipt is signed with receiptSigningCertificate only when a signed receipt was
            // requested; otherwise null is passed.
            outgoingEndResponse.D(builder, protocolVersion, IsSignedReceiptRequested() ? receiptSigningCertificate : null, hpi, IsRoutedTransfer());
            break;

          case 78:
            outgoingEndResponse.e(builder, protocolVersion, IsSignedReceiptRequested() ? receiptSigningCertificate : null, hpi, IsRoutedTransfer());
            break;

          case 74:
            builder.f("J");
            break;
        }

        builder.o();
        DD(builder.D());
        LogPacket(0, builder.D());
      }
      catch (Exception e)
      {
        // Build and send failures are rethrown as code 678; the wait below is outside the try, so
        // its errors pass through unchanged.
        throw new CodecException(678, "Error building packet to send: " + CodecException.D(e));
      }

      if (wait)
      {
        WaitForAck();
        HandleResponse();
      }
    }

    /**
    Disconnects from the OFTP server.
    */
    private void Disconnect()
    {
      // Legacy protocol sessions call ff before the base cH.
      if (IsLegacyProtocol())
      {
        ff();
      }

      base.cH();
    }

    /// <summary>
    /// Checks the remote start-session packet against local expectations and adopts the negotiated
    /// values; each mismatch throws, and only a version mismatch under enforceProtocolVersion sends
    /// an end session first.
    /// </summary>
    private void ProcessStartSession()
    {
      remoteCapabilities.h(packet, 0);

      // A different version is accepted and adopted unless enforceProtocolVersion is true, in
      // which case an end session with reason 10 goes out and code 671 is thrown.
      if ((remoteCapabilities.b() != GetProtocolVersion()) && (enforceProtocolVersion == true))
      {
        errorPacket.p(10);
        SendPacket(70, false);

        throw new CodecException(671, "Server does not support current OFTP version.");
      }
      SetProtocolVersion(remoteCapabilities.b());

      // The remote SSID and password must equal localSsid and localPassword exactly; failures
      // throw 672 and 674 without sending an end session.
      if (!(remoteCapabilities.p().Equals(localSsid)))
      {
        throw new CodecException(672, "Server supplied an invalid SSID code.");
      }

      if (!(remoteCapabilities.a().Equals(localPassword)))
      {
        throw new CodecException(674, "Server supplied an invalid password.");
      }

      // The remote may not ask for more credit than offered: local 99 and remote 64 settle on 64,
      // local 10 and remote 20 throw 671.
      if (GetCreditCount() < remoteCapabilities.r())
      {
        throw new CodecException(671, "OFTP protocol error.");
      }
      SetCreditCount(remoteCapabilities.r());

      // The exchange buffer size becomes the smaller of the two sides, which SendFileData uses to
      // size data packets.
      if (remoteCapabilities.o() < localCapabilities.o())
      {
        localCapabilities.n(remoteCapabilities.o());
      }

      if (protocolVersion == 3)
      {
        // At version 3 both sides must agree on secure authentication; the message names which
        // side lacks it, based on the local setting.
        if (UsesSecureAuth() != remoteCapabilities.v())
        {
          if (IsSecureAuthActive())
          {
            throw new CodecException(671, "Server does not support secure authorization.");
          }
          else
          {
            throw new CodecException(671, "Server requires secure authorization.");
          }
        }
      }
    }

    /**
    Answers a secure authentication challenge from the remote party.
    */
    private void ProcessAuthChallenge()
    {
      // The challenge length comes from bytes 1 and 2 in the order the 74 case in HandleResponse
      // writes them, and the challenge starts at offset 3.
      int xgLen = PacketBuilder.D(packet[1], packet[2]);
      byte[] xgChallenge = ByteArrayHelper.K(packet, 3, xgLen);

      CmsMessage baReceiver = new CmsMessage(new OftpCmsAdapter(this), new object());

      PacketBuilder builder;
      try
      {
        // The challenge is opened with authenticationCertificate and keyCertificate; any failure
        // sends an end session with reason 12 and the error text, then throws 671.
        baReceiver.qi(xgChallenge);
        baReceiver.K(authenticationCertificate);
        baReceiver.p(keyCertificate);
        baReceiver.f();
      }
      catch (Exception e)
      {
        string xgError = "Authentication failed: " + CodecException.D(e);

        errorPacket.p(12);
        errorPacket.U(xgError);
        SendPacket(70, false);

        throw new CodecException(671, xgError);
      }

      builder = new PacketBuilder(true);
      // The opened content goes back in an "S" packet, and the remote's next packet is waited for
      // and dispatched.
      builder.f("S");
      builder.y(baReceiver.ND());
      builder.o();
      SendRaw(builder.D());

      WaitForAck();
      HandleResponse();
    }

    /**
    Processes a start file packet from the sender.
    */
    private void ProcessStartFile()
    {
      // Parses an incoming start-file packet, checks it, and answers with 50 (accepted) or 51 with
      // a reason code; accepted files set up format, security and the local path used while the
      // data arrives.
      incomingFileHeader.K(packet, 0, protocolVersion);

      answerReasonCode = "";
      answerReasonText = "";

      // When localCapabilities.y() is false the file is refused with reason 14 and receiving ends.
      if (localCapabilities.y() == false)
      {
        answerReasonCode = "14";
        answerReasonText = "The client cannot receive files (SSIDSR=S).";

        SendPacket(51, true);
        receiving = false;
        return;
      }

      // With acceptAnySfid the header's destination and originator become the local and remote
      // SFIDs; otherwise the destination must match localSfid or the SFID in localCapabilities,
      // and the originator must equal remoteSfid.
      if (acceptAnySfid) {
        localSfid = incomingFileHeader.o();
        remoteSfid = incomingFileHeader.x();
      } else {
        if (!localSfid.Equals(incomingFileHeader.o()) && !localCapabilities.p().Equals(incomingFileHeader.o()))
        {
          answerReasonCode = "02";
          answerReasonText = "Unexpected destination.";

          // An unexpected destination is refused with reason 02, then the session is ended and
          // code 676 thrown; a wrong originator throws 673 without any answer.
          SendPacket(51, true);
          EndSession();
          throw new CodecException(676, "Server returned an invalid client SFID code.");
        }

        if (!remoteSfid.Equals(incomingFileHeader.x()))
        {
          throw new CodecException(673, "Server supplied an invalid SFID code.");
        }
      }

      fileFormat = incomingFileHeader.Dj();
      // The record count restarts for formats 2 and 3, the only formats ProcessDataBuffer counts
      // records for.
      if ((fileFormat == 2 || fileFormat == 3))
      {
        recordCount = 0;
      }

      maxRecordSize = incomingFileHeader.DD();

      if (protocolVersion == 3)
      {
        // Security, compression, signed receipt and description are read only at version 3; older
        // versions take only the restart position.
        restartPosition = incomingFileHeader.DB();
        securityLevel = incomingFileHeader.DA();
        compressed = (incomingFileHeader.Dt() == 1);
        signedReceipt = ByteArrayHelper.KX(incomingFileHeader.G(), "Y");
        fileDescription = incomingFileHeader.i();
      }
      else
      {
        restartPosition = incomingFileHeader.DB();
      }

      // The local name comes from receivedFileNameFormat applied to the header; an empty
      // receivedFileDirectory gives an empty name, so no file is written unless cnk is set.
      receivedFileNames[0] = ((receivedFileDirectory.Length > 0) ? Path.Combine(receivedFileDirectory, incomingFileHeader.mc(receivedFileNameFormat)) : "");

      // A name that resolves outside receivedFileDirectory, such as one holding "..", is refused
      // with reason 01 before the file query event runs.
      if ((receivedFileNames[0].Length > 0) && !IsInsideDirectory(receivedFileDirectory, receivedFileNames[0]))
      {
        answerReasonCode = "01";
        answerReasonText = PacketHelper.G(answerReasonCode);
        SendPacketAndWait(51);
        return;
      }

      // Single-element arrays let the RaiseFileQuery handler change acceptance, overwrite, reason
      // code, message and the local name.
      bool[] xgAccept = new Boolean[] { true };
      bool[] xgOverwrite = new Boolean[] { overwriteFiles };
      int[] xgErr = new Int32[1];
      string[] xgMsg = new string[] { "" };

      RaiseFileQuery(incomingFileHeader.L(), incomingFileHeader.mm(virtualFileDateFormat), incomingFileHeader.o(), incomingFileHeader.x(), xgAccept, receivedFileNames, xgOverwrite, xgErr, xgMsg);
      if (IsSignedReceiptRequested() == true)
      {
        if (IsRoutedTransfer() == false)
        {
          incomingFileHeader.DK();
        }
      }

      // Decision order: a refusal by the handler wins, then a set cnk clears the file name, then
      // an existing file is refused with 13 or deleted depending on the overwrite value the
      // handler left.
      answerReasonCode = "";
      if ((xgAccept[0] == false))
      {
        answerReasonCode = PacketHelper.D(xgErr[0]);
        answerReasonText = xgMsg[0];
        if ((answerReasonText == null) || (((answerReasonText.Length == 0))))
        {
          // A missing or empty handler message is replaced by PacketHelper.G for the code.
          answerReasonText = PacketHelper.G(answerReasonCode);
        }
      } else if (cnk != null) {
        receivedFileNames[0] = "";
      }
      else if (((xgOverwrite[0] == false)) && (new PathHelper(receivedFileNames[0]).n() == true))
      {
        answerReasonCode = "13";
        answerReasonText = "File exists and overwrite is set to false.";
      }
      else if (((xgOverwrite[0] == true)) && (new PathHelper(receivedFileNames[0]).n() == true))
      {
        (new PathHelper(receivedFileNames[0])).f();
      }

      // Any reason code set above refuses the file with 51 and waits for the sender's next packet.
      if (answerReasonCode.Length > 0)
      {
        SendPacketAndWait(51);
        return;
      }

      RaiseFileSending(1, receivedFileNames, incomingFileHeader.L(), incomingFileHeader.mm(virtualFileDateFormat), incomingFileHeader.o(), incomingFileHeader.x());
      receivedBufferCount = 0;
      // Acceptance is sent without waiting, since the data packets that follow are handled in
      // OnDataReceived.
      SendPacket(50, false);
    }

    /// <summary>
    /// Both paths are made absolute; adding a trailing separator keeps "/in2/x" from passing for
    /// base "/in", and "/in/../etc/x" resolves to "/etc/x" and fails. Any exception from the path
    /// calls counts as outside.
    /// </summary>
    private static bool IsInsideDirectory(string baseDir, string path)
    {
      try
      {
        string xgBase = Path.GetFullPath(baseDir);
        if (!xgBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !xgBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
          xgBase += Path.DirectorySeparatorChar;
        }
        return Path.GetFullPath(path).StartsWith(xgBase, StringComparison.Ordinal);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /**
    Continues a sending session when a start file is acknowledged.
    */
    private void ProcessStartFilePositive()
    {
      ByteArrayHelper.TT(packet, 1, (packet.Length - 2));
    }

    /**
    Parses for reason for sending file is being rejected.
    */
    private void ProcessStartFileNegative()
    {
      // Bytes 1 and 2 hold the reason code and byte 3 the retry flag; the method always ends by
      // throwing code 671.
      int xgErrorResponse = int.Parse(ByteArrayHelper.TT(packet, 1, 2));

      //Checks to see if restart was requested and allowed
      if (ByteArrayHelper.KX(ByteArrayHelper.TT(packet, 3, 1), "y")) {
        retry = true;
      }

      if (protocolVersion == 3)
      {
        // At version 3 a nonzero length in bytes 4 to 6 means reason text follows from offset 7,
        // and the message becomes the code plus that text.
        int xgAnswerLen = int.Parse(ByteArrayHelper.TT(packet, 4, 3));
        if (xgAnswerLen > 0)
        {
          string xgAnswerReason = ((xgAnswerLen > 0) ? ByteArrayHelper.TT(packet, 7, xgAnswerLen) : "");
          throw new CodecException(671, xgErrorResponse + (": " + xgAnswerReason));
        }
      }

      string xgErrorReason = PacketHelper.n(xgErrorResponse);
      // Without reason text the message comes from PacketHelper.n, except code 13, which gets a
      // fixed message.
      if (xgErrorResponse == 13) {
        xgErrorReason = "File exists and overwrite is set to false.";
      }
      throw new CodecException(671, xgErrorReason);
    }

    /**
    Parses for acknowledgement end response to knowledge of successfully
    sent file and continues with data transmission.
    */
    private void ProcessEndFilePositive()
    {
      // A "Y" in byte 1, or sendCdAfterEfpa, makes this side hand the turn over with a 82 packet
      // and handle the answer.
      if (ByteArrayHelper.TT(packet, 1, 1).Equals("Y") || (sendCdAfterEfpa))
      {
        SendPacketAndWait(82);
      }
    }

    /**
    Processes an end-to-end response from the destination.
    */
    private void ProcessEndToEndResponse()
    {
      // Parses a positive end response, adopts its destination and originator as local and remote
      // SFIDs, and raises the end-response event with direction 0.
      incomingEndResponse.D(packet, 0, protocolVersion);
      SetLocalSfid(incomingEndResponse.m());
      SetRemoteSfid(incomingEndResponse.D());

      String[] xgFile = new string[] { incomingEndResponse.i() };
      RaiseIncomingFile(incomingEndResponse.x(), incomingEndResponse.G(virtualFileDateFormat), incomingEndResponse.m(), incomingEndResponse.D(), incomingEndResponse.f(), incomingEndResponse.e(), incomingEndResponse.U(), xgFile, incomingEndResponse.o(), 0);

      // The handler may put a hash into the array; when it decodes to a non-empty value on a
      // non-routed transfer, it must equal the response's hash and the signature is checked with
      // receiptVerificationCertificate, or code 682 is thrown.
      byte[] xgServerHash = ByteArrayHelper.n(xgFile[0]);
      byte[] xgSignature = incomingEndResponse.w();
      if ((xgServerHash.Length != 0) && (IsRoutedTransfer() == false))
      {
        if (ByteComparer.n(xgServerHash, incomingEndResponse.p()) == false)
        {
          throw new CodecException(682, "Received hash did not match original hash.");
        }

        CmsMessage baVerifier = new CmsMessage(new OftpCmsAdapter(this), new object());
        baVerifier.qm(false);
        baVerifier.qi(xgSignature);
        baVerifier.U(receiptVerificationCertificate);
        baVerifier.o();
      }
    }
    
    /**
    Parses a nonspecific end answer response to a sent file.
    */
    private void ProcessNegativeEndResponse()
    {
      // Same parsing, event and receipt checks as for a positive end response, using the negative
      // form of the parser.
      incomingEndResponse.U(packet, 0, protocolVersion);
      SetLocalSfid(incomingEndResponse.m());
      SetRemoteSfid(incomingEndResponse.D());

      String[] xgFile = new string[] { incomingEndResponse.i() };
      RaiseIncomingFile(incomingEndResponse.x(), incomingEndResponse.G(virtualFileDateFormat), incomingEndResponse.m(), incomingEndResponse.D(), incomingEndResponse.f(), incomingEndResponse.e(), incomingEndResponse.U(), xgFile, incomingEndResponse.o(), 0);
    	
      byte[] xgServerHash = ByteArrayHelper.n(xgFile[0]);
      byte[] xgSignature = incomingEndResponse.w();
      if ((xgServerHash.Length != 0) && (IsRoutedTransfer() == false))
      {
        if (ByteComparer.n(xgServerHash, incomingEndResponse.p()) == false)
        {
          throw new CodecException(682, "Received hash did not match original hash.");
        }

        CmsMessage baVerifier = new CmsMessage(new OftpCmsAdapter(this), new object());
        baVerifier.qm(false);
        baVerifier.qi(xgSignature);
        baVerifier.U(receiptVerificationCertificate);
        baVerifier.o();
      }

      // Non-routed transfers also raise error 671 with the text for the response's reason code;
      // routed ones only fire the event.
      if (IsRoutedTransfer() == false)
      {
        string xgErrorReason = PacketHelper.L(incomingEndResponse.e());
        RaiseError(671, xgErrorReason);
      }
    }

		/**
		Parses an end session packet from the destination.
		*/
    private void ProcessEndSession()
    {
      // Bytes 1 and 2 hold the two-digit reason; "09" maps to "Timeout." and code 201, other known
      // codes to 671, 675 or 677.
      int xgErrorResponse = int.Parse(ByteArrayHelper.TT(packet, 1, 2));

      string xgErrorReason = "";
      switch (xgErrorResponse)
      {
        case 01: xgErrorReason += "Command not recognized.";
          break;
        case 02: xgErrorReason += "Protocol violation.";
          break;
        case 03: xgErrorReason += "Invalid client SSID code.";
          break;
        case 04: xgErrorReason += "Invalid client password.";
          break;
        case 05: xgErrorReason += "Local site emergency close down.";
          break;
        case 06: xgErrorReason += "Command contained invalid data.";
          break;
        case 07: xgErrorReason += "Exchange Buffer size error.";
          break;
        case 08: xgErrorReason += "Resources not available.";
          break;
        case 09: xgErrorReason += "Timeout.";
          break;
        case 10: xgErrorReason += "Mode or capabilities incompatible.";
          break;
        case 11: xgErrorReason += "Invalid challenge response.";
          break;
        case 12: xgErrorReason += "Secure authentication requirements incompatible";
          break;
        case 99: xgErrorReason += "Unspecified OFTP protocol error.";
          break;
      }
    
      // At version 3, when the packet is longer than 6 bytes, a three-digit length at offset 3
      // gives reason text starting at offset 6, added in parentheses.
      if ((protocolVersion == 3) && (packet.Length > 6))
      {
        int xgAnswerLen = int.Parse(ByteArrayHelper.TT(packet, 3, 3));
        string xgAnswerReason = ByteArrayHelper.TT(packet, 6, xgAnswerLen);
        if (xgAnswerReason.Length > 0)
        {
          xgErrorReason += " (" + xgAnswerReason + ")";
        }
      }

      switch (xgErrorResponse)
      {
        case 01: throw new CodecException(671, xgErrorReason);
        case 02: throw new CodecException(671, xgErrorReason);
        case 03: throw new CodecException(675, xgErrorReason);
        case 04: throw new CodecException(677, xgErrorReason);
        case 05: throw new CodecException(671, xgErrorReason);
        case 06: throw new CodecException(671, xgErrorReason);
        case 07: throw new CodecException(671, xgErrorReason);
        case 08: throw new CodecException(671, xgErrorReason);
        case 09: throw new CodecException(201, xgErrorReason);
        case 10: throw new CodecException(671, xgErrorReason);
        case 11: throw new CodecException(671, xgErrorReason);
        case 12: throw new CodecException(671, xgErrorReason);
        case 99: throw new CodecException(671, xgErrorReason);
        // An unknown reason code does not throw; it only clears receiving, which ends a
        // ReceiveFiles wait.
        default:
          receiving = false;
          break;
      }
    }

    /**
		Parses an early file answer no response.
    */
    private void ProcessEndFileNegative()
    {
      // Builds a message tagged with the two-digit reason, adds any version 3 reason text, clears
      // receiving and throws 671.
      int xgErrorResponse = int.Parse(ByteArrayHelper.TT(packet, 1, 2));

      string xgErrorMsg = "[EFNA:" + xgErrorResponse + "] ";
      xgErrorMsg += PacketHelper.s(xgErrorResponse);
      if ((protocolVersion == 3) && (packet.Length > 6))
      {
        int xgAnswerLen = int.Parse(ByteArrayHelper.TT(packet, 3, 3));
        string xgAnswerReason = ByteArrayHelper.TT(packet, 6, xgAnswerLen);
        if (xgAnswerReason.Length > 0)
        {
          xgErrorMsg += " (" + xgAnswerReason + ")";
        }
      }

      receiving = false;

      throw new CodecException(671, xgErrorMsg);
    }

    /**
    Returns the length held in a subrecord header.
    */
    private static int GetSubrecordLength(byte[] subrecordHeader)
    {
      // Keeps the low six bits; 0xA8 gives 40.
      return (byte)((subrecordHeader[0] & 0xFF) & 0x3F);
    }

    /// <summary>
    /// Handles one data packet: walks its subrecords, writes each one, counts records, and sends a
    /// credit packet after every GetCreditCount() packets.
    /// </summary>
    private void ProcessDataBuffer()
    {
      // Before any output is open, an existing target file with overwriteFiles false stops the
      // transfer with code 681.
      if (outputStream == null && cnk == null && outputStream == null && overwriteFiles == false && receivedFileNames[0].Length > 0 && new PathHelper(receivedFileNames[0]).n() == true)
      {
        throw new CodecException(681, "Local file exists and overwrite is set to false.");
      }

      receivedBufferCount++;

      // Subrecords start after the command byte; each is one header byte followed by the length it
      // holds.
      int xgPos = 1;
      while (xgPos < packet.Length)
      {
        int xgLen = GetSubrecordLength(ByteArrayHelper.K(packet, xgPos, 1));
        xgPos++;

        if (IsSignedReceiptRequested() == true)
        {
          if (IsRoutedTransfer() == false)
          {
            // For signed receipts on non-routed transfers every subrecord is also fed to the
            // incoming header through mX, matching the sending side.
            incomingFileHeader.mX(ByteArrayHelper.K(packet, xgPos, xgLen));
          }
        }

        WriteIncomingData(packet, xgPos, xgLen);
        xgPos += xgLen;

        // Records are counted per subrecord only for plain data in formats 2 and 3.
        if ((((UsesSecurity()) || (UsesCompression())) == false))
        {
          if (fileFormat == 2 || fileFormat == 3) {
            ++recordCount;
          }
        }
      }

      // After as many packets as the credit count, a "C" credit packet goes out; with credit 3,
      // packets 1 and 2 only count and the third triggers it and resets the count.
      if (receivedBufferCount >= GetCreditCount())
      {
        try
        {
          PacketBuilder builder = new PacketBuilder(true);
          builder.f("C");
          builder.f("", 2, "Reserved");
          builder.o();

          SendRaw(builder.D());
          receivedBufferCount = 0;
        }
        catch (Exception ex)
        {
          throw new CodecException(678, "Error sending packet: " + CodecException.D(ex));
        }
      }
    }

    /**
    Processes the end of a data transfer by one process.
    */
    private void ProcessEndFile()
    {
      // Finishes a received file: ends receipt hashing, closes the output, decodes any temp file
      // into the final name, lets the handler decide on a receipt, and releases ReceiveFiles.
      if (IsSignedReceiptRequested() == true)
      {
        if (IsRoutedTransfer() == false)
        {
          incomingFileHeader.DP();
        }
      }

      try
      {
        // The supplied stream cnk is closed only when coo is true; a file stream is always closed.
        if (outputStream != null) {
          outputStream.XA();
        } else if (cnk != null && coo == true) {
          cnk.XA();
        }
        outputStream = null;

        // A temp file exists only for secured or compressed non-routed data, and DecodeFile turns
        // it into receivedFileNames[0].
        if (tempReceivedFile.Length > 0) {
          DecodeFile(receivedFileNames[0], tempReceivedFile);
        }
      }
      catch (Exception e)
      {
        RaiseError(679, "Error closing file: " + CodecException.D(e));
        throw new CodecException(679, "Error closing file: " + CodecException.D(e));
      }

      // The receipt default is true; the RaiseFileProgress handler may set the array element to
      // false, and ReceiveFiles and the 52 packet use that result.
      sendReceipt = true;
      Boolean[] xgAccept = new Boolean[] {sendReceipt};
      RaiseFileProgress(1, receivedFileNames[0], incomingFileHeader.L(), incomingFileHeader.mm(virtualFileDateFormat), incomingFileHeader.o(), incomingFileHeader.x(), outgoingEndResponse.e(), outgoingEndResponse.U(), bytesReceived, incomingFileHeader.Z(), xgAccept);
      sendReceipt = xgAccept[0];

      // RaiseEndResponse fires only when the header's DM() holds and the destination equals the
      // SFID in localCapabilities.
      if (incomingFileHeader.DM() && incomingFileHeader.o().Equals(localCapabilities.p()))
      {
        RaiseEndResponse(receivedFileNames[0], incomingFileHeader.DH());
      }

      // These two flags end the wait in ReceiveFiles and mark the file as completed.
      fileReceived = true;
      receiving = false;

      FileOps.D(hpi);
    }    

    /**
    Verifies and Decrypts Data
    */
    private string DecodeFile(string fileName, string sourceFile)
    {
      // Undoes the sender's stages in reverse order: decrypt, decompress, verify. Each stage
      // writes a temp file and deletes its input; a failure sets a reason code on
      // outgoingEndResponse, raises error 671 and skips later stages.
      ReadableFile xgInStream = null;
      WritableFile xgOutStream = null;

      bool xgError = false;
      string xgTempFile1 = "";
      string xgTempFile2 = "";
      string xgTempFile3 = "";

      try
      {
        if (UsesEncryption())
        {
          try
          {
            xgTempFile1 = PacketHelper.J(tempPath, fileName + ".decrypted", hpi);

            CmsMessage baDecryptor = new CmsMessage(new OftpCmsAdapter(this), new object());
            baDecryptor.K(decryptionCertificate);
            baDecryptor.p(keyCertificate);
            baDecryptor.qC(sourceFile);
            baDecryptor.qn(xgTempFile1);
            baDecryptor.f();
            
            // The input is deleted only after the stage succeeds, and the stage's output becomes
            // the next input.
            new PathHelper(sourceFile).f();
            sourceFile = xgTempFile1;
          }
          catch (Exception e)
          {
            // Decryption failure sets reason 33; decompression uses 32 and verification 31, each
            // with the text from PacketHelper.L.
            outgoingEndResponse.K(33);
            outgoingEndResponse.o(PacketHelper.L(33));
            RaiseError(671, "" + 33 + ":" + PacketHelper.L(33) + " (" + CodecException.D(e) + ")");
            xgError = true;
          }
          finally {
            // The stage's temp file is removed unless it became the current source, so a failed
            // stage leaves no partial output.
            if (!(sourceFile.Equals(xgTempFile1))) { 
              PacketHelper.p(xgTempFile1); 
            }
          }
        }

        if ((xgError == false) && (UsesCompression()))
        {
          try
          {
            xgTempFile2 = PacketHelper.J(tempPath, fileName + ".decompressed", hpi);

            xgInStream = new ReadableFile(sourceFile);
            xgOutStream = new WritableFile(xgTempFile2);
            
            CmsPipeline bsDecompressor = new CmsPipeline(null, hpi, xgOutStream, true);
            bsDecompressor.OA(Xk());
            bsDecompressor.e(false);
            bsDecompressor.gy(false);
            // Decompression runs the temp file through CmsPipeline with a compressed-data content
            // type header.
            bsDecompressor.y("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", xgInStream);

            xgInStream.XA();
            xgInStream = null;

            xgOutStream.XA();
            xgOutStream = null;

            new PathHelper(sourceFile).f();
            sourceFile = xgTempFile2;
          }
          catch (Exception e)
          {
            outgoingEndResponse.K(32);
            outgoingEndResponse.o(PacketHelper.L(32));
            RaiseError(671, "" + 32 + ":" + PacketHelper.L(32) + " (" + CodecException.D(e) + ")");
            xgError = true;
          }
          finally {
            if (xgInStream != null) {
              try {
                xgInStream.XA();
                xgInStream = null;
              } catch (IOException) {
              }
            }

            if (xgOutStream != null) {
              try {
                 xgOutStream.XA();
                 xgOutStream = null;
              } catch (IOException) {
              }
            }

            if (!(sourceFile.Equals(xgTempFile2)))
            {
              PacketHelper.p(xgTempFile2);
            }
          }
        }

        if ((xgError == false) && (UsesSigning()))
        {
          try
          {
            xgTempFile3 = PacketHelper.J(tempPath, fileName + ".verified", hpi);

            xgInStream = new ReadableFile(sourceFile);
            xgOutStream = new WritableFile(xgTempFile3);
            CmsMessage baVerifier = new CmsMessage(new OftpCmsAdapter(this), new object());
            // Signer and verification certificates are added when set; verification runs through
            // o() with the verified content going to the .verified file.
            if (signerCertificate != null)
            {
              baVerifier.h().Add(signerCertificate);
            }
            if (verificationCertificate != null)
            {
              baVerifier.h().Add(verificationCertificate);
            }
            baVerifier.b(xgInStream);
            baVerifier.m(xgOutStream);
            baVerifier.o();

            xgInStream.XA();
            xgInStream = null;

            xgOutStream.XA();
            xgOutStream = null;

            new PathHelper(sourceFile).f();
            sourceFile = xgTempFile3;
          }
          catch (Exception e)
          {
            outgoingEndResponse.K(31);
            outgoingEndResponse.o(PacketHelper.L(31));
            RaiseError(671, "" + 31 + ":" + PacketHelper.L(31) + " (" + CodecException.D(e) + ")");
            xgError = true;
          }
          finally
          {
            if (xgInStream != null) {
              try {
                 xgInStream.XA();
                 xgInStream = null;
              } catch (IOException) {
              }
            }

            if (xgOutStream != null) {
              try {
                 xgOutStream.XA();
                 xgOutStream = null;
              } catch (IOException) {
              }
            }

            if (!(sourceFile.Equals(xgTempFile3)))
            {
              PacketHelper.p(xgTempFile3);
            }
          }
        }

        // Only secured or compressed files need moving; after an error the intermediate is deleted
        // when deleteOnError is set, and fileName is returned even though no file was moved there.
        if (UsesSecurity() || UsesCompression())
        {
          if ((xgError))
          {
            if (deleteOnError)
            {
              new PathHelper(sourceFile).f();
            }
            return fileName;
          }
          
          // With overwriteFiles the target is deleted first; a failed move raises and throws 679.
          if (overwriteFiles) { (new PathHelper(fileName)).f(); }
          if ((FileOps.J(sourceFile, fileName) == false))
          {
            RaiseError(679, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + fileName + "'.");
            throw new CodecException(679, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + fileName + "'.");
          }
        }
      }
      catch (Exception e)
      {
        // Every failure in this method, including the move failure above, is raised and rethrown
        // as code 679.
        RaiseError(679, "Error processing file: " + CodecException.D(e));
        throw new CodecException(679, "Error processing file: " + CodecException.D(e));
      }

      return fileName;
    }

    /**
    Handles incoming file information.  If the file is not open, then it
    opens it, and then writes the buffer to the file.  The bytes are decrypted
    and/or decompressed if the mode is set as such.
    */
    private void WriteIncomingData(byte[] data, int offset, int count)
    {      
      // Writes one subrecord of received data, opening the output on the first call for a file: a
      // CMS pipeline around cnk when set, otherwise a file at receivedFileNames[0] or a .tmp temp
      // file for secured or compressed data.
      try
      {
        if (outputStream == null && cnk != null) {
          CmsPipeline pipeline = new CmsPipeline(new OftpCmsAdapter(this), hpi, cnk);
          pipeline.OA(Xk());
          // Each pipeline stage is on only for non-routed transfers whose header asked for it.
          pipeline.e(IsRoutedTransfer() == false && UsesEncryption());
          pipeline.p(IsRoutedTransfer() == false && UsesCompression());
          pipeline.gy(IsRoutedTransfer() == false && UsesSigning());
          pipeline.o(decryptionCertificate);
          pipeline.T(keyCertificate);
          if (signerCertificate != null)
          {
            pipeline.gR(signerCertificate);
          }
          if (verificationCertificate != null)
          {
            pipeline.gR(verificationCertificate);
          }

          pipeline.gA(false);

          outputStream = new OutputStreamWrapper(pipeline, coo);
        }

        // A file opens only when there is a local name; with neither cnk nor a name the data is
        // reported by the event but written nowhere.
        if (outputStream == null && receivedFileNames[0].Length > 0)
        {
          bytesReceived = 0;
          string xgFilePath = receivedFileNames[0];

          if ((UsesSecurity()) || (UsesCompression()))
          {
            if ((!(IsRoutedTransfer())))
            {
              // Secured or compressed data goes to a temp file that ProcessEndFile later decodes
              // into the final name.
              xgFilePath = PacketHelper.J(tempPath, xgFilePath + ".tmp", hpi);
              tempReceivedFile = xgFilePath;
            }
            else
            {
              tempReceivedFile = "";
            }
          }
          else
          {
            tempReceivedFile = "";
          }
          
          outputStream = new WritableFile(xgFilePath);
        }

        // Every subrecord raises the event with the running byte count and a copy of its bytes,
        // naming the temp file when one is used.
        bytesReceived += count;
        string xgReportedName = ((tempReceivedFile.Length > 0) ? tempReceivedFile : receivedFileNames[0]);
        RaiseFileSent(1, xgReportedName, incomingFileHeader.L(), incomingFileHeader.mm(virtualFileDateFormat), incomingFileHeader.o(), incomingFileHeader.x(), bytesReceived, ByteArrayHelper.K(data, offset, count));

        if (outputStream != null)
        {
          outputStream.WH(data, offset, count);
        }
      }
      catch (Exception e)
      {
        RaiseError(679, "Error writing data to file: " + CodecException.D(e));
        throw new CodecException(679, "Error writing data to file: " + CodecException.D(e));
      }
    }

    /// <summary>
    /// Rebuilds packets from the stream: first the 4-byte header, then a body of the size it
    /// states; complete bodies land in packet, data and end-file packets are handled here, and
    /// waitingForResponse is cleared.
    /// </summary>
    public override void OnDataReceived(byte[] data, bool flag)
    {
      try
      {
        switch (readState)
        {
          case 0:
            ArrayCopier.D(data, 0, header, headerRead, data.Length);

            headerRead += (data.Length);
            if (headerRead < header.Length)
            {
              // Dy gets the number of header bytes still missing.
              Dy(header.Length - headerRead);
            }
            else
            {
              // Bytes 1 to 3 of the header hold the total packet length; a length of 10 leaves a
              // 6-byte body, and a length of 4 means no body, so another header is expected.
              int xgRoom = ByteArrayHelper.y(header, 1, 3);
              if ((xgRoom - headerRead) == 0)
              {
                this.Dy(4);
                headerRead = 0;
              }
              else
              {
                packet = new byte[xgRoom - headerRead];
                this.Dy(xgRoom - headerRead);
                bodyRead = 0;

                readState = 1;
              }
            }
            break;

          case 1:
            ArrayCopier.D(data, 0, packet, bodyRead, data.Length);

            bodyRead += (data.Length);
            if (bodyRead < packet.Length)
            {
              Dy(packet.Length - bodyRead);
            }
            else
            {
              // Data packets are handled before the reader is reset, while packet still holds the
              // buffer.
              if (packet[0] == 68)
              {
                ProcessDataBuffer();
              }

              this.Dy(4);
              readState = 0;

              LogPacket(1, packet);

              // End-file packets are handled after logging, so the log shows the packet before the
              // receipt events fire.
              if (packet[0] == 84)
              {
                ProcessEndFile();
              }

              headerRead = 0;
              waitingForResponse = false;

              // During a transfer, an end-session packet disconnects and is parsed here; its
              // exception reaches AS through the catch below.
              if (transferActive == true)
              {
                if (packet[0] == 70)
                {
                  Disconnect();
                  ProcessEndSession();
                }
              }
            }
            break;
        }
      }
      catch (Exception x)
      {
        // Any error is passed to AS, wrapped into a CodecException when it is not one already, so
        // it does not leave this method.
        AS((x is CodecException) ? (CodecException)x : new CodecException(x));
      }
      FileOps.D(hpi);
    }

    public override void OnClosed(int code, string description)
    {
      // The open output stream is closed with errors ignored; otherwise cnk is closed only when
      // coo is true.
      if (outputStream != null) {
        try {
          outputStream.XA();
        } catch (Exception) {
        }
        outputStream = null;
      } else if (cnk != null && coo == true ) {
        try {
          cnk.XA();
        } catch (Exception) {
        }
      }

      base.OnClosed(code, description);
    }

    /**
    Mutates the packet in order to be recorded into the proprietary log
    file.
    */
    private void LogPacket(int direction, byte[] data)
    {
      // Updates transferState from the command byte, raises the packet event and log lines, and
      // turns the speaker role on a 82 packet; unknown command bytes are neither logged nor
      // counted.
      int xgCt;

      if (direction == 0)
      {
        // Outgoing buffers still carry their 4-byte header, so the command byte is at offset 4;
        // incoming bodies start with it.
        xgCt = data[4];
      }
      else
      {
        xgCt = data[0];
      }

      switch (xgCt)
      {
        case 73:
          transferState = 1;
          break;

        case 88:
          if (direction == 1) {
            transferState = 2;
          }
          break;

        case 72:
          transferState = 3;
          break;

        case 50:
          transferState = 4;
          break;

        case 51:
          transferState = 9;
          RaiseError(687, "File was not accepted by the destination.");
          break;

        case 84:
          transferState = 5;
          break;

        case 52:
          transferState = 6;
          break;

        case 53:
          transferState = 6;
          RaiseError(687, "File was not successfully received by the destination.");
          break;

        case 70:
          transferState = 8;
          break;

        case 69:
          transferState = 7;
          break;

        case 78:
          transferState = 7;
          if (direction == 1)
          {
            RaiseError(687, "The file was not processed successfully by the destination.");
          }
          break;

        case 65:
        case 67:
        case 68:
        case 74:
        case 80:
        case 82:
        case 83:
          break;

        // Any byte not listed returns here, skipping the events and the direction change.
        default:
          return;
      }

      byte[] xgData = data;

      if (direction == 1)
      {
        // Incoming bodies get the header saved by OnDataReceived put back in front, so both
        // directions are reported with the header.
        xgData = new byte[data.Length + header.Length];
        ArrayCopier.D(header, 0, xgData, 0, header.Length);
        ArrayCopier.D(data, 0, xgData, header.Length, data.Length);
      }

      // Start-session packets go through ApplyPadding when tl() is true.
      if (tl() == true && xgCt == 88)
      {
        xgData = ApplyPadding(xgData);
      }

      if ((friendlyLogFormat == true))
      {
        xgData = CompressPayload(xgData);
      }

      string xgCmd = PacketHelper.r(xgCt);
      RaisePacket(direction, xgData, xgCt, xgCmd);

      // One summary line when Xj() is at least 1, and the packet text as well when it is at least
      // 3.
      if (Xj() >= 1)
      {
        RaiseLog(1, (((direction == 1) ? ("Incoming [") : ("Outgoing [")) + xgCt + "] " + xgCmd), "OFTP");
      }

      if (Xj() >= 3)
      {
        string xgDisplayText = ((friendlyLogFormat == true) ? ByteArrayHelper.vX(xgData) : ByteArrayHelper.vX(CompressPayload(xgData)));
        RaiseLog(1, xgDisplayText, "OFTP");
      }

      // Turning happens after logging, for packets sent and received alike.
      if (xgCt == 82)
      {
        ToggleDirection();
      }
    }

    public void RaiseIncomingFile(string virtualFile, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int direction)
    {
      // This event and the next four are skipped when hpf is non-null; RaiseEndResponse,
      // RaiseFileQuery, RaisePacket and RaiseLog only need a sink.
      if (hpf == null) {
            if(events != null) {
              events.O(virtualFile, dateTime, destination, originator, creator, reasonCode, reasonText, fileHash, signature, direction);
            }
          }
    }

    public override void RaiseError(int code, string message)
    {
      if (hpf == null) {
        if(events != null) {
          events.OE(code, message);
        }
      }
    }

    public void RaiseFileProgress(int direction, string localFile, string virtualFile, string dateTime, string destination, string originator, int reasonCode, string reasonText, long byteCount, string fileHash, bool[] accept)
    {
      if (hpf == null) {
        if(events != null) {
          events.I(direction, localFile, virtualFile, dateTime, destination, originator, reasonCode, reasonText, byteCount, fileHash, accept);
        }
      }
    }

    public void RaiseFileSending(int direction, string[] localFiles, string virtualFile, string dateTime, string destination, string originator)
    {
      if (hpf == null) {
        if(events != null) {
          events.jS(direction, localFiles, virtualFile, dateTime, destination, originator);
        }
      }
    }

    public void RaiseFileSent(int direction, string localFile, string virtualFile, string dateTime, string destination, string originator, long byteCount, byte[] data)
    {
      if (hpf == null) {
            if(events != null) {
              events.I(direction, localFile, virtualFile, dateTime, destination, originator, byteCount, data);
            }
          }
    }

    public void RaiseEndResponse(string localFile, int value)
    {
      if (events != null) {
        events.OF(localFile, value);
      }
    }

    public void RaiseFileQuery(string virtualFile, string dateTime, string destination, string originator, bool[] accept, string[] localFiles, bool[] overwrite, int[] errorCode, string[] errorMessage)
    {
      if (events != null) {
        events.I(virtualFile, dateTime, destination, originator, accept, localFiles, overwrite, errorCode, errorMessage);
      }
    }

    public void RaisePacket(int direction, byte[] data, int packetType, string command)
    {
      if (events != null) {
        events.IN(direction, data, packetType, command);
      }
    }

    public override void RaiseLog(int level, string message, string category)
    {
      if (events != null) {
        events.kk(level, message, category);
      }
    }

    /// <summary>
    /// Returns a copy whose bytes 31 to 38 are set to 0x2A; the input is left unchanged, and data
    /// shorter than 39 bytes raises IndexOutOfRangeException.
    /// </summary>
    public static byte[] ApplyPadding(byte[] data)
    {
      byte[] xgResult = new byte[data.Length];
      ArrayCopier.D(data, 0, xgResult, 0, xgResult.Length);
      for (int xgLoop = 0; xgLoop < 8; xgLoop++)
      {
        xgResult[31 + xgLoop] = 0x2A;
      }
      return xgResult;
    }

    /// <summary>
    /// Copies the data into a ByteBuffer through wg and returns its y() result; LogPacket applies
    /// it for the friendly log format and for the display text.
    /// </summary>
    public static byte[] CompressPayload(byte[] data) {
      ByteBuffer buffer = new ByteBuffer();
      buffer.wg(data);
      return buffer.y();
    }
  }
}
