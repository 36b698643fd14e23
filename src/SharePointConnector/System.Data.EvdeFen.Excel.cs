/*
 * Builds S/MIME output as a chain of pull-based ByteSource wrappers. SmimeEncoder collects
 * settings through its setters, then BuildMimeStream wraps the input in these layers, in order:
 * optional transfer decoding, a digest stream, compression, signing and encryption. Each layer
 * receives the MIME headers of the layer beneath it, and contentHeaders ends up describing the
 * outermost layer. When logging is enabled, LoggingStream is placed between layers and copies each
 * layer's headers and the bytes pulled through it to the sink. GetDigest and ConfigureStream use
 * the digest stream that BuildMimeStream creates, so they only work after that call.
 */
using System;
using System.Text;
using System.Globalization;
namespace SharePointConnector {
  internal sealed class SmimeEncoder : SmimeEncoderBase {
    private bool useCanonicalEol;
    private bool compress;
    private bool encrypt;
    private bool strongEncryption;
    private bool includeSignerChain;
    private bool sign;
    private bool compressWhenSigned;
    private bool decodeTransferEncoding;
    private bool addSignerAttributes;
    private int keyLength;
    private int signingHashId;
    private int encryptionHashId;
    private int signerOption;
    /// <summary>
    /// Created by BuildMimeStream and replaced there when compression runs before signing, so it
    /// covers the content that is actually signed.
    /// </summary>
    private DigestVerifyingStream digestStream;
    private LogSink logger;
    /// <summary>
    /// These initial values are the same ones Reset restores.
    /// </summary>
    private bool detachedSignature = true;
    private bool includeSigningTime = true;
    private bool includeSignerCerts = true;
    private bool trackSignerInfo = true;
    private string signingDigestName = "sha256";
    private string signingKeyAlias = "";
    private string encryptionKeyAlias = "";
    private string contentTypeOid = "1.2.840.113549.1.7.1";
    private string contentDescription = "";
    private string contentHeaders = "";
    private string cipherAlgorithm = "";
    private string hashAlgorithmName = "";
    /// <summary>
    /// Index 0 of signerCertificates holds the primary signer and index 1 the secondary one. The
    /// whole list is handed to the signing streams.
    /// </summary>
    private CertificateList recipients = new CertificateList();
    private CertificateList signerCertificates = new CertificateList();
    internal SmimeEncoder(object owner) : base(owner) {
    }

    /// <summary>
    /// Replaces recipients with a new list but clears signerCertificates in place, so a list
    /// obtained earlier from GetRecipients is left untouched. signingHashId, encryptionHashId,
    /// decodeTransferEncoding, contentDescription and contentTypeOid keep their current values.
    /// </summary>
    public void Reset() {
      useCanonicalEol = false;
      compress = false;
      detachedSignature = true;
      encrypt = false;
      strongEncryption = false;
      includeSigningTime = true;
      includeSignerCerts = true;
      includeSignerChain = false;
      sign = false;
      compressWhenSigned = false;
      trackSignerInfo = true;
      signingDigestName = "sha256";
      signingKeyAlias = "";
      encryptionKeyAlias = "";
      addSignerAttributes = false;
      contentHeaders = "";
      cipherAlgorithm = "";
      keyLength = 0;
      hashAlgorithmName = "";
      recipients = new CertificateList();
      signerCertificates.Clear();
      digestStream = null;
      logger = null;
    }

    /// <summary>
    /// Throws NullReferenceException before BuildMimeStream has run or after Reset, because
    /// digestStream is null then.
    /// </summary>
    public byte[] GetDigest() {
      return digestStream.GetDigestEncoded();
    }

    public CertificateList GetRecipients() {
      return recipients;
    }

    public void SetRecipients(CertificateList value) {
      recipients = value;
    }

    public Certificate GetSigner() {
      if (signerCertificates.Count <= 0) {
        return null;
      }
      return (Certificate)signerCertificates[0];
    }

    /// <summary>
    /// A null value is ignored. Otherwise the list is padded with null entries until index 1
    /// exists, so a secondary certificate can be set before any primary one.
    /// </summary>
    public void SetSecondaryCertificate(Certificate value) {
      if (value != null) {
        while (signerCertificates.Count < 2) {
          signerCertificates.Add(null);
        }
        signerCertificates.J(value, 1);
      }
    }

    /// <summary>
    /// A null value is ignored. An empty list gets the certificate appended, which makes it index
    /// 0; otherwise index 0 is passed to J.
    /// </summary>
    public void SetPrimaryCertificate(Certificate value) {
      if (value != null) {
        if (signerCertificates.Count == 0) {
          signerCertificates.Add(value);
          return;
        }
        signerCertificates.J(value, 0);
      }
    }

    public void SetSigningHashId(int value) {
      signingHashId = value;
    }

    public void SetEncryptionHashId(int value) {
      encryptionHashId = value;
    }

    /// <summary>
    /// With keyLength 128 and a name that passes either KX check, the result is that name followed
    /// by "CBC128". Other names are returned unchanged.
    /// </summary>
    public string GetCipherName() {
      var name = AlgorithmNames.o(cipherAlgorithm);
      if (!ByteArrayHelper.fA(name)) {
        if (ByteArrayHelper.KX(name, "AES") || ByteArrayHelper.KX(name, "RC2")) {
          name = name + "CBC" + keyLength;
        }
      }
      return name;
    }

    /// <summary>
    /// Uppercasing with the invariant culture happens first, so lowercase input reaches the
    /// comparisons the same way as uppercase. The comparisons run on the value f returns.
    /// </summary>
    public void SetCipherAlgorithm(string algorithm) {
      algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
      cipherAlgorithm = ByteArrayHelper.f(algorithm);
      // A bare RC2 identifier matches none of the RC2 branches, so it takes the 128 fallback below.
      if (cipherAlgorithm.Equals("RC2CBC40")) {
        keyLength = 40;
      } else if (cipherAlgorithm.Equals("RC2CBC64")) {
        keyLength = 64;
      } else if (cipherAlgorithm.Equals("RC2CBC128")) {
        keyLength = 128;
      } else if (cipherAlgorithm.Equals("AESCBC128") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.2")) {
        keyLength = 128;
      } else if (cipherAlgorithm.Equals("AESCBC192") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.22")) {
        keyLength = 192;
      } else if (cipherAlgorithm.Equals("AESCBC256") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.42")) {
        keyLength = 256;
      } else if (cipherAlgorithm.Equals("AESGCM") || cipherAlgorithm.Equals("AESGCM128") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.6")) {
        keyLength = 128;
      } else if (cipherAlgorithm.Equals("AESGCM192") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.26")) {
        keyLength = 192;
      } else if (cipherAlgorithm.Equals("AESGCM256") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.46")) {
        keyLength = 256;
      } else {
        keyLength = 0;
      }
      // The GCM identifiers kept here are compared again in BuildMimeStream to choose the
      // authEnveloped-data header, so this conversion must run before encryption is built.
      cipherAlgorithm = AlgorithmNames.T(cipherAlgorithm);
      if (cipherAlgorithm.Equals("1.2.840.113549.3.2") || cipherAlgorithm.Equals("2.16.840.1.101.3.4.1.2")) {
        // Only fills in a length that none of the earlier branches set. A length chosen above is
        // never overwritten.
        if (keyLength == 0) {
          keyLength = 128;
        }
      }
    }

    public bool IsStrongEncryption() {
      return strongEncryption;
    }

    public void SetStrongEncryption(bool value) {
      strongEncryption = value;
    }

    public void SetDecodeTransferEncoding(bool value) {
      decodeTransferEncoding = value;
    }

    public void SetSigningDigestName(string value) {
      signingDigestName = value;
    }

    public void SetSigningKeyAlias(string value) {
      signingKeyAlias = value;
    }

    public void SetEncryptionKeyAlias(string value) {
      encryptionKeyAlias = value;
    }

    public void SetUseCanonicalEol(bool value) {
      useCanonicalEol = value;
    }

    public void SetDetachedSignature(bool value) {
      detachedSignature = value;
    }

    public void SetIncludeSigningTime(bool value) {
      includeSigningTime = value;
    }

    public void SetIncludeSignerCerts(bool value) {
      includeSignerCerts = value;
    }

    public void SetIncludeSignerChain(bool value) {
      includeSignerChain = value;
    }

    public void SetHashAlgorithmName(string value) {
      hashAlgorithmName = value;
    }

    /// <summary>
    /// Forwards to the current digest stream, so BuildMimeStream must have run first.
    /// </summary>
    public void ConfigureStream(string first, string second, string third, string fourth) {
      digestStream.SetMdnData(first, second, third, fourth);
    }

    public string GetContentHeaders() {
      return contentHeaders;
    }

    public bool GetCompressWhenSigned() {
      return compressWhenSigned;
    }

    public void SetCompressWhenSigned(bool value) {
      compressWhenSigned = value;
    }

    public void SetLogger(LogSink value) {
      logger = value;
    }

    /// <summary>
    /// Returning true requires both a sink and a true result from its Mu check. Every LoggingStream
    /// wrapper in BuildMimeStream depends on this.
    /// </summary>
    public bool IsLoggingEnabled() {
      return logger != null && logger.Mu();
    }

    public bool GetTrackSignerInfo() {
      return trackSignerInfo;
    }

    public void SetTrackSignerInfo(bool value) {
      trackSignerInfo = value;
    }

    public void SetAddSignerAttributes(bool value) {
      addSignerAttributes = value;
    }

    public bool GetAddSignerAttributes() {
      return addSignerAttributes;
    }

    public void SetContentDescription(string value) {
      contentDescription = value;
    }

    /// <summary>
    /// Returns the outermost source without reading it. Layers wrap each other in a fixed order,
    /// and useBase64 is recomputed at each layer so only the outermost layer is base64-encoded. For
    /// example, with signing and encryption both on, the signed layer stays binary and only the
    /// envelope gets base64. After the call, GetContentHeaders describes that outermost layer.
    /// </summary>
    public ByteSource BuildMimeStream(ByteSource input, bool encryptData, bool compressData, bool signData, string headers, bool base64Encode, int hashId) {
      if (!ByteArrayHelper.fA(headers)) {
        Log(logger, 2, "Input headers: " + headers);
      }
      var useBase64 = base64Encode;
      encrypt = encryptData;
      compress = compressData;
      sign = signData;
      // A caller-supplied nonzero hashId takes precedence; hashAlgorithmName is parsed only when
      // signing and none was given. The same id drives the digest stream and the micalg value.
      if (signData && hashId == 0) {
        hashId = ParseHashAlgorithm(hashAlgorithmName);
      }
      if (IsLoggingEnabled()) {
        input = new LoggingStream(input, logger, ".input", headers);
      }
      // The header match is done on lowercased text but needs exactly one space after the colon.
      // headers must not be null when this flag is set, because ToLower is called on it.
      if (decodeTransferEncoding) {
        if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64")) {
          input = new Base64DecodeStream(input);
        } else if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable")) {
          input = new QuotedPrintableStream(input);
        }
      }
      digestStream = new DigestVerifyingStream(input, headers, hashId);
      ByteSource output = digestStream;
      // Cleared here so the first wrapping layer receives no inner headers; each layer below then
      // replaces it with its own.
      contentHeaders = "";
      // Compression before signing. Its output is binary whenever signing or encryption follows,
      // and the digest stream is rebuilt over the compressed bytes so the signer covers them.
      if (compressData && compressWhenSigned) {
        Log(logger, 2, "Compression enabled");
        Log(logger, 1, "Beginning compression");
        output = new CompressionStream(output, contentHeaders, logger);
        useBase64 = base64Encode && !signData && !encryptData;
        contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
        contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
        contentHeaders = contentHeaders + "Content-Transfer-Encoding: " + (useBase64 ? "base64" : "binary") + "\r\n\r\n";
        if (useBase64) {
          output = new Base64EncodeStream(output);
        }
        if (IsLoggingEnabled()) {
          output = new LoggingStream(output, logger, ".compress", contentHeaders);
        }
        digestStream = new DigestVerifyingStream(output, contentHeaders, hashId);
      }
      if (signData) {
        var micAlg = GetMicAlgorithm(hashId);
        // For example, with base64Encode and compressData set, encryption off and
        // compressWhenSigned false, this evaluates to false because compression still has to wrap
        // the signed layer.
        useBase64 = base64Encode && !encryptData && (!compressData || compressWhenSigned);
        Log(logger, 1, "Beginning signing");
        // A detached signature never gets a Base64EncodeStream here, whatever useBase64 is. The
        // multipart/signed headers carry the generated boundary and micalg instead.
        if (detachedSignature) {
          Log(logger, 2, "Signature detached");
          var boundary = GenerateBoundary();
          Log(logger, 2, "Generated boundary: " + boundary);
          output = new DetachedSignStream(digestStream, boundary, useCanonicalEol, includeSigningTime, includeSignerCerts, includeSignerChain, hashId, signerCertificates, trackSignerInfo, addSignerAttributes, signingHashId);
          ((DetachedSignStream)output).y(contentTypeOid);
          ((DetachedSignStream)output).D(signerOption != 0);
          ((DetachedSignStream)output).f(contentDescription);
          contentHeaders = "MIME-Version: 1.0\r\n";
          contentHeaders = contentHeaders + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micAlg + "; boundary=\"" + boundary + "\"\r\n\r\n";
        } else {
          Log(logger, 2, "Signature non-detached");
          output = new SignedDataStream(digestStream, includeSigningTime, includeSignerCerts, includeSignerChain, hashId, signerCertificates, trackSignerInfo, addSignerAttributes, signingHashId, contentTypeOid, logger);
          contentHeaders = "Mime-Version: 1.0\r\n";
          contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
          if (useBase64) {
            contentHeaders += "Content-Transfer-Encoding: base64\r\n";
          }
          contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
          if (useBase64) {
            output = new Base64EncodeStream(output);
          }
        }
        if (IsLoggingEnabled()) {
          output = new LoggingStream(output, logger, ".sign", contentHeaders);
        }
      }
      // Compression after signing wraps the signed output, and the headers from signing are handed
      // into CompressionStream.
      if (compressData && !compressWhenSigned) {
        Log(logger, 2, "Compression enabled");
        Log(logger, 1, "Beginning compression");
        output = new CompressionStream(output, contentHeaders, logger);
        useBase64 = base64Encode && !encryptData;
        contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
        contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
        contentHeaders = contentHeaders + "Content-Transfer-Encoding: " + (useBase64 ? "base64" : "binary") + "\r\n\r\n";
        if (useBase64) {
          output = new Base64EncodeStream(output);
        }
        if (IsLoggingEnabled()) {
          output = new LoggingStream(output, logger, ".compress", contentHeaders);
        }
      }
      // The envelope's base64 choice depends only on base64Encode because nothing wraps it. It
      // receives the inner layer's headers and every recipient.
      if (encryptData) {
        Log(logger, 1, "Beginning encryption");
        output = new EnvelopeEncryptStream(output, contentHeaders, recipients, recipients.Count, cipherAlgorithm, keyLength, strongEncryption, signingDigestName, signingKeyAlias, encryptionKeyAlias, encryptionHashId, logger);
        contentHeaders = "Mime-Version: 1.0\r\n";
        contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
        if (base64Encode) {
          contentHeaders += "Content-Transfer-Encoding: base64\r\n";
        }
        contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
        // These identifiers are the GCM ones SetCipherAlgorithm can leave in cipherAlgorithm; only
        // for them is the smime-type changed in the header just built.
        if (cipherAlgorithm == "2.16.840.1.101.3.4.1.6" || cipherAlgorithm == "2.16.840.1.101.3.4.1.26" || cipherAlgorithm == "2.16.840.1.101.3.4.1.46") {
          contentHeaders = contentHeaders.Replace("smime-type=enveloped-data", "smime-type=authEnveloped-data");
        }
        if (base64Encode) {
          output = new Base64EncodeStream(output);
        }
        if (IsLoggingEnabled()) {
          output = new LoggingStream(output, logger, ".encrypt", contentHeaders);
        }
      }
      return output;
    }

    /// <summary>
    /// Names are compared after lowercasing, and dotted identifiers are compared exactly. Only
    /// "sha1" also has an unhyphenated form, so "SHA-384" gives 5 while "sha384" throws. Ids run 1
    /// for sha1, 2 for md5, 3 for sha-224, 4 for sha-256, 5 for sha-384 and 6 for sha-512.
    /// </summary>
    private static int ParseHashAlgorithm(string name) {
      int id = 0;
      if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha1") || name.ToLower(CultureInfo.InvariantCulture).Equals("sha-1") || name.Equals("1.3.14.3.2.26")) {
        id = 1;
      } else if (name.ToLower(CultureInfo.InvariantCulture).Equals("md5") || name.Equals("1.2.840.113549.2.5")) {
        id = 2;
      } else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-256") || name.Equals("2.16.840.1.101.3.4.2.1")) {
        id = 4;
      } else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-384") || name.Equals("2.16.840.1.101.3.4.2.2")) {
        id = 5;
      } else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-512") || name.Equals("2.16.840.1.101.3.4.2.3")) {
        id = 6;
      } else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-224") || name.Equals("2.16.840.1.101.3.4.2.4")) {
        id = 3;
      } else {
        throw new CodecException(10194, "Unrecognized hash algorithm.");
      }
      return id;
    }

    /// <summary>
    /// Reverses ParseHashAlgorithm's numbering into micalg text. An id outside 1 to 6 yields an
    /// empty name, which then goes into the multipart/signed header as is.
    /// </summary>
    private static string GetMicAlgorithm(int id) {
      var name = "";
      if (id == 1) {
        name = "sha1";
      } else if (id == 2) {
        name = "md5";
      } else if (id == 4) {
        name = "sha-256";
      } else if (id == 5) {
        name = "sha-384";
      } else if (id == 6) {
        name = "sha-512";
      } else if (id == 3) {
        name = "sha-224";
      }
      return name;
    }

    /// <summary>
    /// Seeded from this instance's hash code. A CodecException from the two calls inside the try is
    /// swallowed, so boundary generation itself does not throw that exception, and the result
    /// always starts with "boundary".
    /// </summary>
    private string GenerateBoundary() {
      var seed = ByteArrayHelper.vG(GetHashCode());
      var hash = new HashAccumulator(null, new object());
      hash.q(seed);
      try {
        hash.Z(1);
        hash.DM(2);
      } catch (CodecException) {
      }
      return "boundary" + ByteArrayHelper.vX(hash.y());
    }

    /// <summary>
    /// A message is written only when the sink exists, its Mk level is at least the requested level
    /// and Mu holds. Level 1 marks the start of a stage and level 2 carries detail.
    /// </summary>
    private static void Log(LogSink sink, int level, string message) {
      if (sink != null && sink.Mk() >= level && sink.Mu()) {
        sink.uO(level, message, "INFO");
      }
    }
  }

  /// <summary>
  /// Pass-through source that copies every byte read from the wrapped source to the sink under a
  /// label such as ".sign". It logs the layer's headers once, at construction.
  /// </summary>
  internal sealed class LoggingStream : ByteSource {
    private LogSink logger;
    private ByteSource inner;
    private string label = "";
    public LoggingStream(ByteSource source, LogSink sink, string name, string headers) {
      inner = source;
      logger = sink;
      if (name == null) {
        name = "";
      }
      label = name;
      LogHeaders(headers);
    }

    public override int Available() {
      return inner.Available();
    }

    /// <summary>
    /// End of stream (-1) is returned without logging. Any other value is masked to one byte and
    /// logged singly.
    /// </summary>
    public override int ReadByte() {
      var value = inner.ReadByte();
      if (value != -1) {
        var single = new byte[] { (byte)(value & 0xFF) };
        LogBytes(single, 0, 1);
      }
      return value;
    }

    public override int Read(byte[] buffer, int offset, int count) {
      // count is overwritten with the number actually read, so only filled bytes are logged and a
      // zero or negative result logs nothing.
      count = inner.Read(buffer, offset, count);
      if (count > 0) {
        LogBytes(buffer, offset, count);
      }
      return count;
    }

    public override void Flush() {
      inner.Flush();
    }

    /// <summary>
    /// Null or empty headers log nothing. Otherwise the text is padded to end in a blank line: "A:
    /// b" gains "\r\n\r\n" and "A: b\r\n" gains one more "\r\n", so the logged headers are always
    /// separated from the body bytes that follow.
    /// </summary>
    private void LogHeaders(string headers) {
      var text = headers;
      if (logger != null && logger.Mu()) {
        if (text == null || text.Length == 0) {
          return;
        }
        if (!text.EndsWith("\r\n\r\n", StringComparison.Ordinal)) {
          if (text.EndsWith("\r\n", StringComparison.Ordinal)) {
            text += "\r\n";
          } else {
            text += "\r\n\r\n";
          }
        }
        var bytes = ByteArrayHelper.vC(text);
        logger.SO(label, bytes, 0, bytes.Length);
      }
    }

    private void LogBytes(byte[] buffer, int offset, int count) {
      if (logger != null && logger.Mu()) {
        logger.SO(label, buffer, offset, count);
      }
    }
  }
}
