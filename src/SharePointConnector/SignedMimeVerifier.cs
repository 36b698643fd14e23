/*
 * Verifies CMS/PKCS #7 signed messages that arrive in chunks and reports each signer to an
 * ICmsTarget. Input is either a multipart body with a detached signature part or a single encoded
 * structure. The constructor reads micalg and boundary from the headers and decides which digests
 * to run. ProcessInput then walks the multipart state machine, or hands the bytes, after any
 * Base64 decoding, to the CmsParser built around this instance. Content passed to contentWriter in
 * this class is always fed to UpdateDigests first, so the running digests match what was written.
 * Finish must come last: it flushes buffered data, parses the detached signature, finalises the
 * digests and runs VerifySignedData, whose result fills the getters.
 */
using System;

namespace SharePointConnector
{
    sealed class SignedMimeVerifier : DecoderBase
    {
        /// <summary>
        /// Bytes the parser left unconsumed in one ProcessInput call; they are put in front of the
        /// next call's input so that a structure split across chunks is still parsed as a whole.
        /// </summary>
        private byte[] pushBackBuffer = new byte[0];
        /// <summary>
        /// Filled by Finish from the digest bytes chosen in VerifySigner and returned by
        /// GetContent; it stays empty until Finish succeeds.
        /// </summary>
        private byte[] digestValue = new byte[0];
        /// <summary>
        /// Raw bytes of the signature part, captured by ProcessMultipart in state 4; Finish decodes
        /// them and passes them to the parser.
        /// </summary>
        private byte[] detachedSignature = new byte[0];
        /// <summary>
        /// Holds the delimiter with "--" in front; a non-empty value sends every ProcessInput call
        /// down the multipart path, and an empty one sends it through the parser.
        /// </summary>
        private byte[] boundary = new byte[0];
        /// <summary>
        /// Accumulates multipart input across calls; each state drops the prefix it has finished
        /// with, so the data it still looks at starts at index 0.
        /// </summary>
        private ByteComparer buffer;
        private CmsParser parser;
        private Certificate signerCertificate;
        /// <summary>
        /// Caller-supplied certificates; VerifySigner searches them first and may resolve them
        /// through a store lookup.
        /// </summary>
        private CertificateList signerCerts;
        /// <summary>
        /// Certificates carried inside the signed message, rebuilt by CollectCertificates on every
        /// VerifySignedData call.
        /// </summary>
        private CertificateList messageCerts;
        /// <summary>
        /// Certificates listed after the matched signer certificate in messageCerts; VerifySigner
        /// appends them and then uses them as chain candidates when verifyChain is set.
        /// </summary>
        private CertificateList additionalCerts = new CertificateList();
        /// <summary>
        /// True only until the first non-PEM chunk has been sniffed for Base64, so detection runs
        /// once per message.
        /// </summary>
        private bool checkBase64 = true;
        private ARG contentWriter;
        /// <summary>
        /// When micalg names a known algorithm only that one digest is created; otherwise all six
        /// are attempted, and a digest left null is skipped by UpdateDigests and yields null from
        /// FinishDigest.
        /// </summary>
        private System.Security.Cryptography.HashAlgorithm md5Digest;
        private System.Security.Cryptography.HashAlgorithm sha1Digest;
        private System.Security.Cryptography.HashAlgorithm sha256Digest;
        private System.Security.Cryptography.HashAlgorithm sha384Digest;
        private System.Security.Cryptography.HashAlgorithm sha512Digest;
        private System.Security.Cryptography.HashAlgorithm sha224Digest;
        private MimeHeaderScanner headerScanner = new MimeHeaderScanner();
        /// <summary>
        /// Batch buffer for WriteContent: content waits here until a write would fill it, and
        /// Finish flushes whatever is left.
        /// </summary>
        private byte[] contentBuffer = new byte[65536];
        /// <summary>
        /// Multipart phase: 0 before the first boundary, 1 part headers, 2 signed content, 3
        /// signature part headers, 4 signature body, 5 done. ProcessMultipart only ever moves it
        /// forward.
        /// </summary>
        private int state;
        private Base64Decoder base64Decoder;
        /// <summary>
        /// Count of valid bytes at the start of contentBuffer; reset to 0 after each flush in
        /// WriteContent.
        /// </summary>
        private int contentLength;
        private string hashAlgorithmName = "";
        private string smimeCapabilities = "";
        private string signingTime = "";
        private string digestAlgorithmName = "";
        private bool normalizeLineEndings;
        private bool requirePss;
        private bool skipVerification;
        private bool verifyChain;
        private ICmsTarget target;
        private ByteSource contentReader;
        private LogSink logger;

        /// <summary>
        /// Passes false for ignoreMicAlg, so a micalg parameter in the headers limits which digests
        /// get computed.
        /// </summary>
        internal SignedMimeVerifier(ICmsTarget target, ARG contentWriter, CertificateList signerCerts, string headers) : this(target, contentWriter, signerCerts, headers, false)
        {
        }

        internal SignedMimeVerifier(ICmsTarget target, ARG contentWriter, CertificateList signerCerts, string headers, bool ignoreMicAlg)
        {
            this.target = target;
            this.contentWriter = contentWriter;
            this.signerCerts = signerCerts;
            // The parser receives this instance, so this verifier's own members are reachable from
            // the parsing that ProcessInput and Finish drive.
            parser = new CmsParser(this);
            this.buffer = new ByteComparer();
            try
            {
                // Single-element arrays act as out parameters for ParseContentType; both start
                // empty, so an absent header or parameter leaves them empty.
                string[] micalg = new string[]{""};
                string[] boundaryValue = new string[]{""};
                ParseContentType(headers, micalg, boundaryValue);

                // A missing or empty boundary parameter leaves boundary empty, which selects the
                // single-structure path in ProcessInput.
                if(boundaryValue[0] != null && boundaryValue[0].Length > 0)
                {
                    boundary = ByteArrayHelper.vC("--" + boundaryValue[0]);
                    Log(logger, 1, "VERIFY", "Input message boundary: " + boundaryValue[0]);
                }

                // Clearing micalg means none of the named branches match, so the fallback below
                // computes every digest.
                if (ignoreMicAlg)
                {
                    micalg[0] = "";
                }

                // Only the digest that micalg names is created. If the signer info later names a
                // different digest algorithm, VerifySigner finds null in that algorithm's slot.
                if (ByteArrayHelper.KX(micalg[0], "sha1") || ByteArrayHelper.KX(micalg[0], "sha-1"))
                {
                    sha1Digest = CryptoFactory.a("sha1");
                }
                else if (ByteArrayHelper.KX(micalg[0], "md5"))
                {
                    md5Digest = CryptoFactory.a("md5");
                }
                else if (ByteArrayHelper.KX(micalg[0], "sha-256") || ByteArrayHelper.KX(micalg[0], "sha256"))
                {
                    sha256Digest = CryptoFactory.a("sha-256");
                }
                else if (ByteArrayHelper.KX(micalg[0], "sha-384") || ByteArrayHelper.KX(micalg[0], "sha384"))
                {
                    sha384Digest = CryptoFactory.a("sha-384");
                }
                else if (ByteArrayHelper.KX(micalg[0], "sha-512") || ByteArrayHelper.KX(micalg[0], "sha512"))
                {
                    sha512Digest = CryptoFactory.a("sha-512");
                }
                else if (ByteArrayHelper.KX(micalg[0], "sha-224") || ByteArrayHelper.KX(micalg[0], "sha224"))
                {
                    sha224Digest = CryptoFactory.a("sha-224");
                }
                else
                {
                    //If the Content-Type header wasn't found, try all the hash algorithms
                    sha1Digest = CryptoFactory.a("sha1");
                    // A failure creating md5 or sha-224 is swallowed and leaves that digest null,
                    // while a CryptographicException from the other four becomes CodecException
                    // 10220.
                    try
                    {
                        md5Digest = CryptoFactory.a("md5");
                    }
                    catch (Exception)
                    {
                    }

                    sha256Digest = CryptoFactory.a("sha-256");
                    sha384Digest = CryptoFactory.a("sha-384");
                    sha512Digest = CryptoFactory.a("sha-512");

                    try
                    {
                        sha224Digest = CryptoFactory.a("sha-224");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (System.Security.Cryptography.CryptographicException e1)
            {
                throw new CodecException(10220, e1.Message);
            }
        }

        /// <summary>
        /// Returns the digest bytes that VerifySigner picked for the signer's digest algorithm; the
        /// array is empty before Finish completes.
        /// </summary>
        public byte[] GetContent()
        {
            return digestValue;
        }

        public Certificate GetSignerCertificate()
        {
            return signerCertificate;
        }

        /// <summary>
        /// Replacing the list after construction changes the first and the retry lookups in
        /// VerifySigner, as well as the error code it picks when nothing matches.
        /// </summary>
        public void SetSignerCerts(CertificateList certificates)
        {
            signerCerts = certificates;
        }

        /// <summary>
        /// Returns the same list the verifier keeps appending to, not a copy.
        /// </summary>
        public CertificateList GetAdditionalCerts()
        {
            return additionalCerts;
        }

        public string GetHashAlgorithmName()
        {
            return hashAlgorithmName;
        }

        public string GetDigestAlgorithmName()
        {
            return digestAlgorithmName;
        }

        public string GetSmimeCapabilities()
        {
            return smimeCapabilities;
        }

        public string GetSigningTime()
        {
            return signingTime;
        }

        public void SetNormalizeLineEndings(bool value)
        {
            normalizeLineEndings = value;
        }

        /// <summary>
        /// When true, VerifySigner rejects any signer whose signature algorithm is not RSASSA-PSS,
        /// with code 10192.
        /// </summary>
        public void SetRequirePss(bool value)
        {
            requirePss = value;
        }

        /// <summary>
        /// When a reader is set, Finish takes the signed content from it and does not flush
        /// contentBuffer.
        /// </summary>
        public void SetContentReader(ByteSource value)
        {
            contentReader = value;
        }

        public void SetLogger(LogSink value)
        {
            logger = value;
        }

        /// <summary>
        /// Takes effect only when a target is present; VerifySignedData then reports signers
        /// through ReportSigners and returns an empty result without checking any signature.
        /// </summary>
        public void SetSkipVerification(bool value)
        {
            skipVerification = value;
        }

        /// <summary>
        /// When true, VerifySigner builds a chain from additionalCerts and throws code 280 unless
        /// CertificateHelper.p returns HashConstants.l.
        /// </summary>
        public void SetVerifyChain(bool value)
        {
            verifyChain = value;
        }

        /// <summary>
        /// Returns how many bytes the parser consumed from the pushed-back bytes plus the new
        /// input, or 0 when the multipart path or the header scanner takes the data. Exceptions are
        /// rewrapped as VerificationException, except parser and stream exceptions, which pass
        /// through.
        /// </summary>
        public int ProcessInput(byte[] input, int offset, int length)
        {
            try
            {
                // The multipart path buffers everything itself, so it always returns 0 and never
                // touches pushBackBuffer or the parser.
                if (boundary.Length != 0)
                {
                    ProcessMultipart(input, offset, offset + length);
                    return 0;
                }

                // When the header scanner's D reports true, its buffered output replaces the
                // caller's input; a zero length then returns at once without parsing.
                if (this.headerScanner.D(input, offset, length))
                {
                    input = this.headerScanner.D();
                    offset = this.headerScanner.y();
                    length = this.headerScanner.f();
                    if (length == 0)
                    {
                        return 0;
                    }
                    if (this.headerScanner.o())
                    {
                        Log(logger, 1, "INFO", "Input message PEM encoded");
                    }
                    // PEM input forces Base64 decoding and turns off the sniff below, so the
                    // decision is made once and is never overturned.
                    if (base64Decoder == null && this.headerScanner.o())
                    {
                        checkBase64 = false;
                        base64Decoder = new Base64Decoder();
                    }
                }
                // Only the first chunk that reaches this point is sniffed; after that checkBase64
                // stays false and the decoder choice is fixed for the message.
                if (checkBase64)
                {
                    if (CmsPipeline.f(input, offset, length))
                    {
                        Log(logger, 1, "INFO", "Input message Base64 encoded");
                        base64Decoder = new Base64Decoder();
                    }
                    checkBase64 = false;
                }
                if (base64Decoder != null)
                {
                    // Decoded output starts at index 0 of a new array, so offset and length are
                    // rebased to it.
                    input = base64Decoder.D(input, offset, length);
                    offset = 0;
                    length = input.Length;
                }
                // Example: with 10 pushed-back bytes and 100 new bytes, combined holds 110; if the
                // parser consumes 80, the remaining 30 become the new pushBackBuffer.
                byte[] combined = new byte[pushBackBuffer.Length + length];
                ArrayCopier.D(pushBackBuffer, 0, combined, 0, pushBackBuffer.Length);

                ArrayCopier.D(input, offset, combined, pushBackBuffer.Length, length);

                // The parser always starts at index 0, because the pushed-back bytes must come
                // before the new input.
                int consumed=this.parser.IE(combined, 0);
                pushBackBuffer = new byte[combined.Length - consumed];

                ArrayCopier.D(combined, consumed, pushBackBuffer, 0, combined.Length - consumed);

                return consumed;
            }
            catch(Exception e)
            {
                // Parser and stream exceptions are rethrown as they are, so callers can tell
                // malformed structure and stream problems apart from verification failures.
                if(typeof(CmsParseException).IsInstanceOfType(e))
                {
                    throw (CmsParseException)e;
                }

                if(typeof(CmsStreamException).IsInstanceOfType(e))
                {
                    throw (CmsStreamException)e;
                }

                // Codes 447 and 304 keep their numbers; any other failure is reported as 10196
                // with a fixed message.
                if(typeof(CodecException).IsInstanceOfType(e) && ((CodecException)e).D()==447)
                {
                    throw new VerificationException(e, 447, "Missing data.");
                }
                else if(typeof(CodecException).IsInstanceOfType(e) && ((CodecException)e).D()==304)
                {
                    throw new VerificationException(e, 304, CodecException.D(e));
                }
                else
                {
                    throw new VerificationException(e, 10196, "Signature is not a correct PKCS7 signature.");
                }
            }

        }

        /// <summary>
        /// Each state appends the new bytes to buffer and then sets offset to end, so a call that
        /// falls through several states appends its input only once.
        /// </summary>
        private void ProcessMultipart(byte[] input, int offset, int end)
        {
            int index;
            byte[] chunk;
            // State 0 waits for the first boundary; everything in front of it is discarded without
            // being digested.
            if (state == 0)
            {
                this.buffer.x(input, offset, end);
                offset = end;
                index = this.buffer.Z(boundary);
                if (index < 0)
                {
                    return;
                }
                // Drops everything up to and including the boundary plus the two bytes after it;
                // for example, a 30-byte boundary at index 10 removes the first 42 bytes.
                this.buffer.a(0, index + boundary.Length + 2);
                state = 1;
            }
            if (state == 1)
            {
                this.buffer.x(input, offset, end);
                offset = end;
                index = this.buffer.Z(ProtocolBase.hoy);
                // With no match for ProtocolBase.hoy yet, a false result from CmsPipeline.f on the
                // buffered bytes moves straight to content, treating the part as having no header
                // block; otherwise it waits for more input.
                if (index < 0)
                {
                    if (!CmsPipeline.f(this.buffer.a(), false))
                    {
                        state = 2;
                    }
                    return;
                }
                // The header block counts as signed content only when CmsPipeline.f accepts it and
                // ByteComparer.i for the boundary is not below the match index. The block,
                // including the matched bytes, is then digested and written before content
                // handling starts.
                if (CmsPipeline.f(this.buffer.a(), true) && ByteComparer.i(this.buffer.a(), boundary) >= index)
                {
                    chunk = this.buffer.x(0, index + ProtocolBase.hoy.Length);
                    this.buffer.a(0, index + ProtocolBase.hoy.Length);
                    UpdateDigests(chunk);
                    contentWriter.IB(chunk, 0, chunk.Length, false);
                }
                state = 2;
            }
            if (state == 2)
            {
                this.buffer.x(input, offset, end);
                offset = end;
                index = this.buffer.Z(boundary);
                if (index < 0)
                {
                    // While no boundary is found, boundary.Length + 2 bytes are held back so that
                    // a boundary split across two calls is never digested as content. For example,
                    // with a 32-byte boundary and e() at 100, 66 bytes are emitted and 34 stay
                    // buffered.
                    if (this.buffer.e() <= boundary.Length + 2)
                    {
                        return;
                    }
                    chunk = this.buffer.x(0, this.buffer.e() - (boundary.Length + 2));
                    // consumed keeps the length before normalising, because the buffer must drop
                    // exactly the bytes taken from it even if normalising changes the chunk's
                    // length.
                    int consumed = chunk.Length;
                    if (normalizeLineEndings)
                    {
                        chunk = NormalizeLineBreaks(chunk);
                    }
                    UpdateDigests(chunk);
                    this.buffer.a(0, consumed);
                    contentWriter.IB(chunk, 0, chunk.Length, false);
                    return;
                }
                // An index of 0 or 1 leaves nothing to emit. Otherwise the two bytes in front of
                // the boundary are left out of both the digest and the write.
                if (index > 1)
                {
                    chunk = this.buffer.x(0, index - 2);
                    if (normalizeLineEndings)
                    {
                        chunk = NormalizeLineBreaks(chunk);
                    }
                    UpdateDigests(chunk);
                    this.buffer.a(0, index + boundary.Length + 2);
                    // The last IB argument is true only where content ends: here and for the final
                    // buffered batch in Finish; every intermediate write passes false.
                    contentWriter.IB(chunk, 0, chunk.Length, true);
                }
                state = 3;
            }
            // State 3 skips the signature part's header block, dropping index + 4 bytes once
            // ProtocolBase.hoy is found.
            if (state == 3)
            {
                this.buffer.x(input, offset, end);
                offset = end;
                index = this.buffer.Z(ProtocolBase.hoy);
                if (index < 0)
                {
                    return;
                }
                this.buffer.a(0, index + 4);
                state = 4;
            }
            // State 4 keeps accumulating until another boundary appears, and the bytes before it
            // become the signature. No branch handles state 5, so later input is ignored.
            if (state == 4)
            {
                this.buffer.x(input, offset, end);
                index = this.buffer.Z(boundary);
                if (index >= 0)
                {
                    detachedSignature = this.buffer.x(0, index);
                    state = 5;
                }
            }
        }

        /// <summary>
        /// Order matters here: leftover scanner data and buffered content are digested first, then
        /// the detached signature is parsed, reader content is digested, and only then are the
        /// digests finalised and checked.
        /// </summary>
        public void Finish()
        {
            try
            {
                // Data the header scanner still holds is pushed back through ProcessInput so it
                // reaches the parser or the multipart path before anything else.
                byte[] remaining = this.headerScanner.T();
                if(remaining!=null)
                {
                    this.ProcessInput(remaining, 0, remaining.Length);
                }
                // Buffered encapsulated content is flushed only when no reader is set; with a
                // reader, the reader supplies the content and contentBuffer is left alone.
                if (contentLength > 0 && contentReader == null)
                {
                    UpdateDigests(contentBuffer, 0, contentLength);
                    contentWriter.IB(contentBuffer, 0, contentLength, true);
                }
                if(boundary.Length != 0)
                {
                    Log(logger, 3, "VERIFY", "Detach message signature:  (" + detachedSignature.Length 
                        + ") " + ByteArrayHelper.vH(detachedSignature));

                    // The detached signature goes through DecodeSignature, which picks one of two
                    // conversions from the byte values, before the parser sees it.
                    detachedSignature = DecodeSignature(detachedSignature);
                    this.parser.D(detachedSignature);
                }
                
                if (contentReader != null)
                {
                    int readLength = 0;
                    byte[] readBuffer = new byte[65536];
                    // Reads until Oc returns 0 or less, digesting and writing each batch in the
                    // order it arrives.
                    while ((readLength = contentReader.Oc(readBuffer)) > 0)
                    {
                        UpdateDigests(readBuffer, 0, readLength);
                        contentWriter.IB(readBuffer, 0, readLength, false);
                    }
                }

                // Each digest is finalised exactly once, here; a digest that was never created
                // passes null for its algorithm.
                VerificationResult result = this.VerifySignedData(parser, target, this.FinishDigest(md5Digest), this.FinishDigest(sha1Digest), this.FinishDigest(sha256Digest), this.FinishDigest(sha384Digest), this.FinishDigest(sha512Digest), this.FinishDigest(sha224Digest));

                hashAlgorithmName = result.w;
                digestValue = result.l;
                signerCertificate = result.N;
                smimeCapabilities = result.F;
                digestAlgorithmName = result.V;
                signingTime = result.B;

            }
            catch(Exception e)
            {
                // Codec errors keep their code and message; any other exception becomes code
                // 10196.
                if(typeof(CodecException).IsInstanceOfType(e))
                {
                    CodecException codecError=(CodecException)e;
                    throw new VerificationException(codecError, codecError.D(), codecError.y());
                }
                else
                {
                    throw new VerificationException(e, 10196, CodecException.D(e));
                }
            }
        }

        /// <summary>
        /// Checks a standalone signature against data or a precomputed digest. It uses its own
        /// parser, so this instance's streaming parser and running digests are not touched.
        /// </summary>
        public VerificationResult VerifyDetached(byte[] data, byte[] signature, bool dataIsDigest)
        {
            try
            {
                CmsParser signatureParser = new CmsParser((DecoderBase)null);
                signatureParser.D(signature);
                // With no data supplied, the content embedded in the signature is used when the
                // parsed structure is signed data whose inner value is a BqA.
                if (data == null)
                {
                    if (signatureParser.p is SignedDataStructure)
                    {
                        SignedDataStructure signedData = (SignedDataStructure)signatureParser.p;
                        if (signedData.l.p is BqA)
                        {
                            data = ((BqA)signedData.l.p).D();
                        }
                    }
                }
                // A precomputed digest is passed in every slot, and VerifySigner reads the slot
                // for the signer's digest algorithm, so the caller must supply a digest made with
                // that algorithm.
                if(dataIsDigest)
                {
                    return this.VerifySignedData(signatureParser, target, data, data, data, data, data, data);
                }
                else
                {
                    // Otherwise the data is hashed with all six algorithms up front, because the
                    // signer's digest algorithm is not known until VerifySigner runs.
                    return this.VerifySignedData(signatureParser, target, DigestHelper.q("md5", data), DigestHelper.q("sha1", data), DigestHelper.q("sha-256", data), DigestHelper.q("sha-384", data), DigestHelper.q("sha-512", data), DigestHelper.q("sha-224", data));
                }
            }
            catch (Exception e)
            {
                if(typeof(CodecException).IsInstanceOfType(e))
                {
                    CodecException codecError=(CodecException)e;
                    throw new VerificationException(codecError, codecError.D(), codecError.y());
                }
                else
                {
                    throw new VerificationException(e, 10196, CodecException.D(e));
                }
            }
        }

        /// <summary>
        /// Checks the parsed structure, then verifies either the single signer or, when there are
        /// several, each signer in turn. The digest arguments are per-algorithm slots, and a slot
        /// may be null.
        /// </summary>
        private VerificationResult VerifySignedData(CmsParser cmsParser, ICmsTarget cmsTarget, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
        {
            // A parser whose P flag is false has not produced a complete structure, and this is
            // reported as code 447.
            if (!cmsParser.P)
            {
                throw new VerificationException(447, "No more data.");
            }
            if (!(cmsParser.j.l is SignedDataStructure))
            {
                throw new VerificationException(10196, "Signature is not a correct PKCS7 signature.");
            }
            SignedDataStructure signedData = (SignedDataStructure)cmsParser.j.l;
            // messageCerts is rebuilt before the count checks, so both ReportSigners and
            // VerifySigner search the certificates of this message.
            messageCerts = this.CollectCertificates(signedData);
            // Zero signer infos are rejected. Exactly one digest algorithm entry is required,
            // because VerifySigner compares every signer against entry 0.
            if (signedData.C.T() <= 0)
            {
                throw new VerificationException(10196, "Message was signed by multiple signers, or none.");
            }
            if (signedData.G.T() != 1)
            {
                throw new VerificationException(10196, "Signed message contained multiple message digests, or else none.");
            }
            if (skipVerification && cmsTarget != null)
            {
                ReportSigners(signedData);

                return new VerificationResult();
            }
            // Diagnostic dumps must not affect the outcome, so any exception they raise is
            // dropped.
            try
            {
                LogCertificates(logger, "VERIFY", signedData);
                LogSignerInfos(logger, "VERIFY", signedData);
            }
            catch (Exception)
            {
            }
            if (signedData.C.T() == 1)
            {
                return this.VerifySigner(cmsParser, 0, cmsTarget, md5, sha1, sha256, sha384, sha512, sha224);
            }
            else
            {
                // Returns the first signer that verifies. If all fail, the error from signer 0 is
                // rethrown; for example, with three signers where 0 and 1 fail and 2 passes,
                // signer 2's result is returned.
                VerificationException firstError = null;
                for (int i = 0; i < signedData.C.T(); i++)
                {
                    try
                    {
                        VerificationResult result = this.VerifySigner(cmsParser, i, cmsTarget, md5, sha1, sha256, sha384, sha512, sha224);
                        return result;
                    }
                    catch (VerificationException e)
                    {
                        if (i == 0)
                        {
                            firstError = e;
                        }
                    }

                }
                throw firstError;
            }
        }

        /// <summary>
        /// Tells the target each signer's issuer, serial and key identifier, with certificate bytes
        /// from messageCerts where a match is found and ProtocolBase.N otherwise; no signature is
        /// checked.
        /// </summary>
        private void ReportSigners(SignedDataStructure signedData)
        {
            byte[] certData;
            certData = ProtocolBase.N;
            for (int signerIndex = 0; signerIndex < signedData.C.T(); signerIndex++)
            {
                SignerInfoStructure signer = (SignerInfoStructure)signedData.C.y(signerIndex);
                string issuer = CertificateHelper.o(signer.dzs.A.dze);
                string serialNumber = ByteArrayHelper.vH(signer.dzs.dzf.B);
                byte[] keyIdentifier = signer.G.B;
                CodecException[] findError=new CodecException[]{null};
                Certificate certificate=this.FindCertificate(issuer, serialNumber, keyIdentifier, messageCerts, false, logger, findError);
                if(findError[0]!=null)
                {
                    throw findError[0];
                }
                if(certificate!=null)
                {
                    certData = certificate.h();
                }
                if(target!=null)
                {
                    target.Su(issuer, serialNumber, ByteArrayHelper.vH(keyIdentifier), certData);
                }
            }
        }

        /// <summary>
        /// Dumps every certificate of the message at level 2, and only when the sink exists and
        /// Mu() is true; both standard and extended certificate entries are handled.
        /// </summary>
        public static void LogCertificates(LogSink log, string category, SignedDataStructure signedData)
        {
            if(log==null || log.Mk()<2 || !log.Mu())
            {
                return;
            }
            Log(log, 2, category, "Certificate count: " + signedData.p.T());
            for(int certIndex=0;certIndex<signedData.p.T();certIndex++)
            {
                CertificateChoice choice=(CertificateChoice)signedData.p.y(certIndex);
                Log(log, 2, category, "-----BEGIN Certificate " + certIndex + "-----");
                if(choice.C!=null)
                {
                    Log(log, 2, category, "CertInfoType Certificate");
                    LogCertificate(log, category, choice.C);
                }
                else if(choice.j!=null)
                {
                    Log(log, 2, category, "CertInfoType ExtendedCertificate");
                    ExtendedCertificate extended=choice.j;
                    Log(log, 2, category, "CMSVersion      : " + extended.C.L.k.ToString());
                    LogCertificate(log, category, extended.C.x);
                    Log(log, 2, category, "UnauthAttributes: " + ByteArrayHelper.vH(extended.C.X.B));
                    Log(log, 2, category, "SignatureAlg    : " + extended.l.A.E + " (" + CertificateHelper.uL(extended.l.A.E) + ")");
                    Log(log, 2, category, "SignatureVal    : (" + extended.L.B.Length + " bytes) " + ByteArrayHelper.vH(extended.L.B));
                }
                Log(log, 2, category, "-----END Certificate " + certIndex + "-----");
            }
        }

        /// <summary>
        /// Logs the main fields of one certificate; the issuer and subject unique IDs and the
        /// extensions appear only when their T() reports true.
        /// </summary>
        private static void LogCertificate(LogSink log, string category, X509CertStructure cert)
        {
            if(log==null || log.Mk()<2 || !log.Mu())
            {
                return;
            }
            TbsCertificateStructure tbs=cert.L;
            Log(log, 2, category, "Version          : " + ((VersionStructure)tbs.j.l).k.ToString());
            Log(log, 2, category, "Issuer           : " + CertificateHelper.uw(CertificateHelper.o(tbs.Y.dze)));
            Log(log, 2, category, "SerialNumber     : " + ByteArrayHelper.vH(tbs.N.B));
            Log(log, 2, category, "Subject          : " + CertificateHelper.o(tbs.m.dze));
            Log(log, 2, category, "ValidityFrom     : " + tbs.L.U.p());
            Log(log, 2, category, "ValidityTo       : " + tbs.L.M.p());
            Log(log, 2, category, "PublicKeyAlg     : " + tbs.l.h.A.E + CertificateHelper.uJ(tbs.l.h.A.E));
            if(tbs.dzp.T())
            {
                Log(log, 2, category, "IssuerUniqueID   : " + ByteArrayHelper.vH(tbs.dzp.B));
            }
            if(tbs.dzq.T())
            {
                Log(log, 2, category, "SubjectUniqueID  : " + ByteArrayHelper.vH(tbs.dzq.B));
            }
            if(tbs.p.T())
            {
                Log(log, 2, category, "Extensions       : " + ByteArrayHelper.vH(tbs.p.B));
            }
            Log(log, 2, category, "SignatureAlg     : " + cert.X.A.E + " (" + CertificateHelper.uL(cert.X.A.E) + ")");
            Log(log, 2, category, "SignatureVal     : (" + cert.h.B.Length + " bytes) " + ByteArrayHelper.vH(cert.h.B));
        }

        /// <summary>
        /// Dumps each signer info at level 2: the identifier, the digest algorithm, the signed
        /// attributes, any PSS parameters and the signature value.
        /// </summary>
        public static void LogSignerInfos(LogSink log, string category, SignedDataStructure signedData)
        {
            if(log==null || log.Mk()<2 || !log.Mu())
            {
                return;
            }
            Log(log, 2, category, "SignerInfo count : " + signedData.C.T());
            for(int signerIndex=0;signerIndex<signedData.C.T();signerIndex++)
            {
                SignerInfoStructure signer=(SignerInfoStructure)signedData.C.y(signerIndex);
                Log(log, 2, category, "-----BEGIN SignerInfo " + signerIndex + "-----");
                Log(log, 2, category, "CMSVersion   : " + signer.N.k);
                // A non-empty subject key identifier is logged instead of issuer and serial, since
                // a signer info identifies its certificate one way or the other.
                if(signer.G.B.Length!=0)
                {
                    Log(log, 2, category, "SubjectKeyIdentifier : " + ByteArrayHelper.vH(signer.G.B));
                }
                else
                {
                    Log(log, 2, category, "Issuer       : " + CertificateHelper.o(signer.dzs.A.dze));
                    Log(log, 2, category, "SerialNumber : " + ByteArrayHelper.vH(signer.dzs.dzf.B));
                }
                Log(log, 2, category, "DigestAlg    : " + signer.l.A.E + " (" + OidHelper.U(signer.l.A.E) + ")");
                if(((Asn1Object)signer.H).T())
                {
                    for(int attrIndex=0;attrIndex<signer.H.T();attrIndex++)
                    {
                        AttributeStructure attribute=(AttributeStructure)signer.H.y(attrIndex);
                        Asn1Object value=attribute.dzd.y(0);
                        // The message digest attribute's value is decoded as an octet string so
                        // that the digest bytes are logged, not their encoding.
                        if(attribute.A.E.Equals("1.2.840.113549.1.9.4"))
                        {
                            Asn1OctetString digest=new Asn1OctetString();
                            digest.D(value.o());
                            Log(log, 2, category, "Signed digest: " + ByteArrayHelper.vH(digest.B));
                        }
                        else
                        {
                            Log(log, 2, category, "SignedAttr " + attrIndex + " : (" + attribute.A.E + ") " + ByteArrayHelper.vH(value.o()));
                        }
                    }
                }
                Log(log, 2, category, "SignatureAlg : " + signer.E.A.E + " (" + CertificateHelper.uL(signer.E.A.E) + ") ");
                if(signer.E.A.E.Equals("1.2.840.113549.1.1.10"))
                {
                    RsaPssParameters pssParameters=(RsaPssParameters)signer.E.Y;
                    Log(log, 2, category, "PSS sigAlgorithm:     " + pssParameters.x.A.E);
                    Log(log, 2, category, "PSS maskGenAlgorithm: " + pssParameters.G.l.A.E);
                    Log(log, 2, category, "PSS saltLength:       " + pssParameters.l.k.ToString());
                }
                Log(log, 2, category, "SignatureVal : (" + signer.W.B.Length + " bytes) " + ByteArrayHelper.vH(signer.W.B));
                if(signer.dzt.T())
                {
                    Log(log, 2, category, "UnsignedAttrs:  (" + signer.dzt.B.Length + " bytes) " + ByteArrayHelper.vH(signer.dzt.B));
                }
                Log(log, 2, category, "-----END SignerInfo " + signerIndex + "-----");
            }
        }

        /// <summary>
        /// Verifies one signer info. It checks the algorithms, finds the signer certificate,
        /// optionally validates the chain, picks the matching precomputed digest, checks the signed
        /// attributes and then the signature itself. Any failure is rethrown as
        /// VerificationException.
        /// </summary>
        private VerificationResult VerifySigner(CmsParser cmsParser, int signerIndex, ICmsTarget cmsTarget, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
        {
            try
            {
                VerificationResult result = new VerificationResult();
                SignedDataStructure signedData = (SignedDataStructure)cmsParser.j.l;
                DigestAlgorithmSet digestAlgorithm = (DigestAlgorithmSet)signedData.G.y(0);
                SignerInfoStructure signer = (SignerInfoStructure)signedData.C.y(signerIndex);
                // The signer's digest algorithm must equal the message's single digest algorithm
                // entry, because the digest slot is chosen from that entry.
                if(!signer.l.A.E.Equals(digestAlgorithm.A.E))
                {
                    throw new VerificationException(10220, "Mismatch in message digest algorithm information.");
                }
                result.V = OidHelper.m(signer.E.A.E);

                // For RSASSA-PSS the salt length comes from the algorithm parameters; for anything
                // else it stays -1, and requirePss rejects the signer.
                bool isPss = signer.E.A.E.Equals("1.2.840.113549.1.1.10");
                int saltLength = -1;
                if (isPss)
                {
                    saltLength = ((RsaPssParameters)signer.E.Y).l.k;
                }
                else if (requirePss)
                {
                    throw new CodecException(10192, "S/MIME message was not signed with RSASSA-PSS.");
                }
                // Only a fixed set of RSA and ECDSA signature or key algorithm identifiers, plus
                // PSS, is accepted; anything else is rejected with code 10220 and the identifier
                // in the message.
                if(!signer.E.A.E.Equals("1.2.840.113549.1.1.1") 
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.4")
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.5")
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.11")
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.12")
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.13")
                    && !signer.E.A.E.Equals("1.2.840.113549.1.1.14")

                    && !signer.E.A.E.Equals("1.2.840.10045.2.1") 
                    && !signer.E.A.E.Equals("1.2.840.10045.4.1") 
                    && !signer.E.A.E.Equals("1.2.840.10045.4.3.1") 
                    && !signer.E.A.E.Equals("1.2.840.10045.4.3.2") 
                    && !signer.E.A.E.Equals("1.2.840.10045.4.3.3") 
                    && !signer.E.A.E.Equals("1.2.840.10045.4.3.4") 

                    && !isPss)
                {
                    throw new VerificationException(10220, "Message digest was encrypted with unknown algorithm: " 
                        + signer.E.A.E);
                }
                // Upper-cased with the invariant culture so the serial string does not depend on
                // the current culture.
                string serialNumber = ByteArrayHelper.vH(signer.dzs.dzf.B).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                byte[] signatureValue = signer.W.B;
                CertificateList relativeNames = signer.dzs.A.dze.w;
                string issuer = "";
                // Builds a comma-separated issuer string from every attribute of every relative
                // name, in order; for example, two attributes give "CN=Sales, O=Example".
                for (int nameIndex = 0; nameIndex < relativeNames.Count; nameIndex++)
                {
                    CertificateList attributes = ((RelativeName)relativeNames[nameIndex]).w;
                    for (int attrIndex = 0; attrIndex < attributes.Count; attrIndex++)
                    {
                        NameAttribute attribute = (NameAttribute)attributes[attrIndex];
                        string attributeName = attribute.A.E;
                        string attributeValue="";
                        // Tag 30 (BMPString) is decoded as UTF-16BE, tag 12 (UTF8String) through
                        // vY, and any other tag through vn.
                        if((attribute.dzc.bxe==30))
                        {
                            attributeValue = ByteArrayHelper.KB(attribute.dzc.B, "UTF-16BE");
                        }
                        else if((attribute.dzc.bxe==12))
                        {
                            attributeValue = ByteArrayHelper.vY(attribute.dzc.B);
                        }
                        else
                        {
                            attributeValue = ByteArrayHelper.vn(attribute.dzc.B);
                        }
                        // Values containing a comma are quoted so they do not split the name; for
                        // example, a CN of Sales, East becomes CN="Sales, East".
                        if(attributeValue.IndexOf(",", StringComparison.Ordinal)>=0)
                        {
                            attributeValue = "\"" + attributeValue + "\"";
                        }
                        // Attribute identifiers that CertificateHelper.q knows are replaced by its
                        // short name; unknown ones keep their dotted form.
                        if(CertificateHelper.q(attributeName)!=null)
                        {
                            attributeName = CertificateHelper.q(attributeName);
                        }
                        issuer = issuer + (issuer.Length>0?", ":"") + attributeName + "=" + attributeValue;
                    }
                }
                byte[] keyIdentifier = signer.G.B;
                CodecException[] findError=new CodecException[]{null};
                Log(logger, 1, "VERIFY", "Attempting to find a matching certificate in SignerCerts. SignerCerts count: " + signerCerts.Count);
                Certificate certificate = this.FindCertificate(issuer, serialNumber, keyIdentifier, signerCerts, true, logger, findError);
                // The message's own certificates are searched only when the caller supplied none,
                // so supplied certificates are never silently overridden by embedded ones.
                if(certificate==null && signerCerts.Count==0)
                {
                    //The message probably didn't include an actual signer cert, so just look in the actual SignerInfo
                    Log(logger, 1, "VERIFY", "Attempting to find a matching certificate in signature (" + CertificateHelper.uw(issuer) + ")");
                    //Try it again against the certs that came along with the message itself
                    certificate = this.FindCertificate(issuer, serialNumber, keyIdentifier, messageCerts, false, logger, findError);
                }

                // The target is told about the signer before the failure checks below, so it
                // learns the signer even when verification fails later.
                if(cmsTarget!=null)
                {
                    byte[] certData;
                    // With no certificate found, the target receives the bytes of ProtocolBase.N
                    // instead.
                    certData=ByteArrayHelper.vO(certificate==null?ProtocolBase.N:certificate.i());

                    cmsTarget.Su(issuer, serialNumber, ByteArrayHelper.vH(keyIdentifier).ToUpper(System.Globalization.CultureInfo.InvariantCulture), certData);
                }

                if(certificate==null)
                {
                    //Second try. If the message was signed with an old certificate and you don't have it in SignerCerts, this may work.
                    Log(logger, 1, "VERIFY", "Could not find certificate in signature, check SignerCerts again");
                    certificate = this.FindCertificate(issuer, serialNumber, keyIdentifier, signerCerts, true, logger, findError);
                }

                // The error reported follows the lookup state: a store failure first, then a
                // mismatch against supplied certificates (10201), then no certificate anywhere
                // (10198), and otherwise 10201.
                if(certificate==null)
                {
                    if(findError[0]!=null)
                    {
                        throw findError[0];
                    }
                    if (signerCerts != null && signerCerts.Count > 0)
                    {
                        throw new VerificationException(10201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + serialNumber + ".");
                    }
                    if (messageCerts == null || messageCerts.Count == 0)
                    {
                        throw new VerificationException(10198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + serialNumber + ".");
                    }
                    throw new VerificationException(10201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + serialNumber + ".");
                }
                Log(logger, 1, "VERIFY", "Matched Issuer      : " + CertificateHelper.uw(issuer));
                Log(logger, 1, "VERIFY", "Matched SerialNumber: " + ByteArrayHelper.vH(signer.dzs.dzf.B));
                // Collects every message certificate after the one whose Bv() equals the signer's;
                // for example, with [A, S, B, C] and signer S, B and C are added.
                bool afterSigner = false;
                for (int i = 0; i < messageCerts.Count; i++)
                {
                    Certificate messageCert = (Certificate)messageCerts[i];
                    if(afterSigner)
                    {
                        additionalCerts.Add(messageCert);
                    }
                    if(messageCert.Bv().Equals(certificate.Bv()))
                    {
                        afterSigner = true;
                    }
                }
                // Chain candidates are copies built from additionalCerts; a warning goes to the
                // target as code 280, and a status other than HashConstants.l fails with code 280.
                if(verifyChain)
                {
                    string[] chainWarning=new string[1];
                    string[] chainError=new string[1];
                    CertificateList chainCerts = new CertificateList();
                    for(int chainIndex=0;chainIndex<additionalCerts.Count;chainIndex++)
                    {
                        chainCerts.Add(ByteArrayHelper.vX(((Certificate)additionalCerts[chainIndex]).v()));
                    }
                    uint chainStatus = CertificateHelper.p(certificate, chainCerts, "", "", 0, null, null, chainWarning, chainError);
                    if(cmsTarget!=null && !ByteArrayHelper.fA(chainWarning[0]))
                    {
                        cmsTarget.SR(280, chainWarning[0]);
                    }
                    if(chainStatus != HashConstants.l)
                    {
                        throw new CodecException(280, chainError[0]);
                    }
                }
                // The certificate is re-parsed to reach its public key and key algorithm for the
                // signature check below.
                X509CertStructure certStructure=new X509CertStructure();
                certStructure.D(certificate.i());
                Asn1Object publicKey = certStructure.L.l.l;
                // The digest slot is chosen by the digest algorithm; result.w stores the
                // hyphenated name, for example "sha-256" for sha256, and an unknown name fails
                // with code 10196.
                string hashName = OidHelper.p(digestAlgorithm.A.E);
                if(hashName.Equals("md5"))
                {
                    result.w = "md5";
                    result.l = md5;
                }
                else if(hashName.Equals("sha1"))
                {
                    result.w = "sha1";
                    result.l = sha1;
                }
                else if(hashName.Equals("sha256"))
                {
                    result.w = "sha-256";
                    result.l = sha256;
                }
                else if(hashName.Equals("sha384"))
                {
                    result.w = "sha-384";
                    result.l = sha384;
                }
                else if(hashName.Equals("sha512"))
                {
                    result.w = "sha-512";
                    result.l = sha512;
                }
                else if(hashName.Equals("sha224"))
                {
                    result.w = "sha-224";
                    result.l = sha224;
                }
                else
                {
                    throw new VerificationException(10196, "Unsupported hash algorithm: " + digestAlgorithm.A.E);
                }
                byte[] computedHash=ByteArrayHelper.r(result.l);
                Log(logger, 2, "VERIFY", "Computed hash: " + ByteArrayHelper.vH(computedHash));
                byte[] signedHash=null;
                // Without signed attributes, the signature must cover the content digest directly.
                if(!signer.H.C)
                {
                    signedHash=computedHash;
                }
                else
                {
                    // The signed attributes are re-encoded with the DER SET OF tag in the first
                    // byte before hashing, because signed attributes are hashed as a SET and not
                    // with the implicit tag they carry inside the signer info.
                    byte[] attributesData=signer.H.o();
                    attributesData[0]=(byte)0x31;
                    signedHash=HashAttributes(attributesData, digestAlgorithm.A.E);
                    bool digestFound=false;
                    // Walks the signed attributes to check the message digest and to collect the
                    // S/MIME capabilities and the signing time for the result.
                    for(int attrIndex=0;attrIndex<signer.H.T();attrIndex++)
                    {
                        if(((AttributeStructure)signer.H.y(attrIndex)).A.E.Equals("1.2.840.113549.1.9.4"))
                        {
                            AttributeSet digestValues=((AttributeStructure)signer.H.y(attrIndex)).dzd;
                            // The message digest attribute must carry exactly one value; zero or
                            // several values fail.
                            if(digestValues.T()!=1)
                            {
                                throw new VerificationException(10196, "Could not find Message Digest in authenticatedAttributes.");
                            }
                            Asn1Object digestObject=digestValues.y(0);
                            Asn1OctetString signedDigest=new Asn1OctetString();
                            signedDigest.D(digestObject.o());

                            // The signed digest must equal the computed content digest byte for
                            // byte, otherwise the content was changed after signing.
                            if(!BytesEqual(signedDigest.B, computedHash))
                            {
                                throw new VerificationException(10196, "Message digest mismatch in signature.");
                            }
                            digestFound=true;
                        }
                        else if(((AttributeStructure)signer.H.y(attrIndex)).A.E.Equals("1.2.840.113549.1.9.15"))
                        {
                            AttributeSet capabilityValues=((AttributeStructure)signer.H.y(attrIndex)).dzd;
                            if(capabilityValues.T()>=1)
                            {
                                Asn1Object capabilities=capabilityValues.y(0);
                                result.F = ParseCapabilities(capabilities.B);
                            }
                        }
                        else if(((AttributeStructure)signer.H.y(attrIndex)).A.E.Equals("1.2.840.113549.1.9.5"))
                        {
                            AttributeSet timeValues=((AttributeStructure)signer.H.y(attrIndex)).dzd;
                            if(timeValues.T()>=1)
                            {
                                Asn1Object timeObject=timeValues.y(0);
                                Asn1Time time=new Asn1Time();
                                time.D(timeObject.o());
                                // An unparsable signing time does not fail verification; it is
                                // sent to the target as code 10192 and logged.
                                try
                                {
                                    result.B = time.p();
                                }
                                catch (CodecException timeError)
                                {
                                    if(cmsTarget!=null)
                                    {
                                        cmsTarget.SR(10192, timeError.y());
                                    }
                                    Log(logger, 1, "VERIFY", timeError.y());
                                }
                            }
                        }
                    }
                    // Signed attributes without a message digest attribute cannot bind the
                    // content, so verification fails.
                    if(!digestFound)
                    {
                        throw new VerificationException(10196, "Unable to find message digest in signature.");
                    }
                }
                object verificationKey=null;
                // A key algorithm for which CertificateHelper.qv returns 3 is verified with a
                // DsaVerifier built from the certificate parameters; every other key is read as an
                // RSA exponent and modulus.
                if (CertificateHelper.qv(certStructure.L.l.h.A.E) == 3)
                {
                    DsaVerifier dsaVerifier = new DsaVerifier();
                    dsaVerifier.f(((DsaParameters)certStructure.L.l.h.Y).E);
                    dsaVerifier.y(publicKey.B);
                    verificationKey = dsaVerifier;
                }
                else
                {
                    verificationKey = new System.Security.Cryptography.RSAParameters() { Exponent = ((RsaPublicKeyStructure)publicKey).B.B, Modulus = ((RsaPublicKeyStructure)publicKey).l.B };
                }
                // The check is tried with the last argument true and then false, and it passes if
                // either call returns true.
                bool isValid = CryptoFactory.g(verificationKey, signatureValue, signedHash, hashName, isPss, hashName, saltLength, true);
                if (!isValid)
                {
                    isValid = CryptoFactory.g(verificationKey, signatureValue, signedHash, hashName, isPss, hashName, saltLength, false);
                }
                if(!isValid)
                {
                    throw new VerificationException(10196, "Signature is not valid!");
                }
                // The signer certificate is stored only after the signature has verified, so a
                // failed signer never sets it.
                result.N=certificate;
                Log(logger, 2, "VERIFY", "Matched SignerInfo index: " + signerIndex);
                return result;
            }
            catch (Exception e)
            {
                if(typeof(CodecException).IsInstanceOfType(e))
                {
                    CodecException codecError=(CodecException)e;
                    throw new VerificationException(codecError, codecError.D(), codecError.y());
                }
                else
                {
                    throw new VerificationException(e, 10196, CodecException.D(e));
                }
            }
        }

        /// <summary>
        /// Rebuilds the message certificates in their original order. An entry with neither form is
        /// skipped and, when a target exists, reported as code 10196, so list positions can differ
        /// from the message's positions.
        /// </summary>
        private CertificateList CollectCertificates(SignedDataStructure signedData)
        {
            CertificateList certificates = new CertificateList();
            for(int certIndex=0;certIndex<signedData.p.T();certIndex++)
            {
                CertificateChoice choice=(CertificateChoice)signedData.p.y(certIndex);
                if(choice.C!=null)
                {
                    certificates.Add(new Certificate(choice.C.o()));
                }
                else if(choice.j!=null)
                {
                    certificates.Add(new Certificate(choice.j.C.x.o()));
                }
                else if (target != null)
                {
                    target.SR(10196, "Signed content contained an empty certificate.");
                }
            }
            return certificates;
        }

        /// <summary>
        /// Returns the first certificate whose normalised issuer and serial match, or whose
        /// non-empty key identifier equals Bl(). Failing that, when allowed, it does a store lookup
        /// through the first entry whose Bg() is "*". A failed lookup is reported through error[0]
        /// and returns null.
        /// </summary>
        private Certificate FindCertificate(string issuer, string serialNumber, byte[] keyIdentifier, CertificateList certificates, bool allowStoreLookup, LogSink log, CodecException[] error)
        {
            // A null or empty list returns null without setting error[0], so the caller's
            // fallbacks still run.
            if (certificates == null || certificates.Count == 0)
            {
                return null;
            }
            Certificate match = null;
            // The issuer is normalised through uw once here; each candidate's issuer is normalised
            // the same way before comparing.
            issuer = CertificateHelper.uw(issuer);
            for (int certIndex = 0; certIndex < certificates.Count; certIndex++)
            {
                Certificate candidate = (Certificate)certificates[certIndex];
                if (log != null && log.Mk() >= 2 && log.Mu())
                {
                    ByteBuffer message = new ByteBuffer();
                    message.G("SignerCert issuer: %s, serialNumber: %s\r\n", new object[]{CertificateHelper.uw(candidate.BK()), candidate.Bv()});
                    message.o("SignerInfo issuer: %s, serialNumber: %s", new object[]{CertificateHelper.uw(issuer), serialNumber});
                    Log(log, 2, "VERIFY", message.D());
                }
                string candidateSerial = candidate.Bv();
                // Odd-length serial strings get a leading zero so both sides compare in whole
                // bytes; for example, "ABC" becomes "0ABC".
                candidateSerial = candidateSerial.Length % 2 == 1 ? "0" + candidateSerial : candidateSerial;
                if (candidate != null)
                {
                    if (CertificateHelper.uw(candidate.BK()).Equals(issuer) && CertificateHelper.iB(ByteArrayHelper.vd(serialNumber), ByteArrayHelper.vd(candidateSerial))
                        || (keyIdentifier != null && keyIdentifier.Length != 0 && BytesEqual(candidate.Bl(), keyIdentifier)))
                    {
                        match = candidate;
                        break;
                    }
                }
            }
            if(allowStoreLookup && match==null)
            {
                // Only the first entry whose Bg() is "*" is tried; on success that entry itself is
                // returned as the match.
                for(int certIndex=0;certIndex<certificates.Count;certIndex++)
                {
                    Certificate candidate=(Certificate)certificates[certIndex];
                    if (candidate != null && candidate.Bg().Equals("*"))
                    {
                        try
                        {
                            candidate.J(issuer, serialNumber);
                        }
                        catch (Exception)
                        {
                            error[0] = new VerificationException(10201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + serialNumber + ".");
                            return null;
                        }
                        match = candidate;
                        break;
                    }
                }
            }
            return match;
        }

        /// <summary>
        /// Splits concatenated encoded elements, maps each element's first identifier through
        /// CertificateHelper.uJ and returns the distinct names joined by commas in first-seen
        /// order; for example, X, Y, X gives "X,Y".
        /// </summary>
        private static string ParseCapabilities(byte[] data)
        {
            CertificateList capabilities = new CertificateList();
            while(data.Length != 0)
            {
                Asn1Stream stream = new Asn1Stream(data);
                stream.Du();
                // Stops at the first element whose q() lacks bit 0x10, or whose DM() + L() byte
                // count runs past the remaining data; names collected so far are kept.
                if((stream.q() & 0X10)!=0X10 || stream.DM()+stream.L()>data.Length)
                {
                    break;
                }
                byte[] element = new byte[stream.DM() + stream.L()];
                byte[] rest = new byte[data.Length - element.Length];
                ArrayCopier.D(data, 0, element, 0, element.Length);
                ArrayCopier.D(data, element.Length, rest, 0, rest.Length);
                data=rest;
                stream=new Asn1Stream(element);
                stream.G();
                string capability = CertificateHelper.uJ(stream.Dt());
                bool found = false;
                for (int i = 0; i < capabilities.Count; i++)
                {
                    if(capabilities[i].Equals(capability))
                    {
                        found=true;
                        break;
                    }
                }
                if(!found)
                {
                    capabilities.Add(capability);
                }
            }
            string joined = "";
            for(int i=0;i<capabilities.Count;i++)
            {
                if(i==0)
                {
                    joined=joined + capabilities[i];
                }
                else
                {
                    joined=joined + "," + capabilities[i];
                }
            }
            return joined;
        }

        /// <summary>
        /// Batches content in contentBuffer. When contentLength + length reaches the buffer size,
        /// the buffered and new bytes are digested and written as one array. For example, 65000
        /// buffered plus 600 new gives one 65600-byte write and resets contentLength to 0.
        /// </summary>
        public void WriteContent(byte[] data, int offset, int length)
        {
            if (contentLength + length >= contentBuffer.Length)
            {
                byte[] combined = new byte[contentLength + length];
                ArrayCopier.D(contentBuffer, 0, combined, 0, contentLength);
                ArrayCopier.D(data, offset, combined, contentLength, length);
                UpdateDigests(combined, 0, combined.Length);
                if (logger != null && logger.Mk() >= 3)
                {
                    Log(logger, 3, "VERIFY", "Encapsulated content : " + ByteArrayHelper.vH(combined));
                }
                contentWriter.IB(combined, 0, combined.Length, false);
                contentLength = 0;
            }
            else
            {
                ArrayCopier.D(data, offset, contentBuffer, contentLength, length);
                contentLength += length;
            }
        }

        /// <summary>
        /// Takes micalg and boundary from the parameters after the first ';' of any Content-Type
        /// header. A value already found is never overwritten, and the scan stops once both are
        /// non-empty.
        /// </summary>
        private void ParseContentType(string headers, string[] micalg, string[] boundaryValue)
        {
            micalg[0]="";
            boundaryValue[0]="";
            CertificateList headerList = new CertificateList();
            HeaderParser.q(headerList, headers);
            for (int i = 0; i < headerList.Count; i++)
            {
                MimeHeader header = (MimeHeader)headerList[i];
                if(header.G("Content-Type"))
                {
                    if(micalg[0].Length<=0 || boundaryValue[0].Length<=0)
                    {
                        string value = header.U();
                        int separator = value.IndexOf(';');
                        // A ';' at position 0 or none at all leaves both values as they are.
                        if(separator>0)
                        {
                            CertificateList parameters = HeaderParameterParser.D(ByteArrayHelper.KG(value, separator+1).Trim());
                            if(micalg[0].Length<=0)
                            {
                                micalg[0]=HeaderParameterParser.f(parameters, "micalg");
                            }
                            if(boundaryValue[0].Length<=0)
                            {
                                boundaryValue[0]=HeaderParameterParser.f(parameters, "boundary");
                            }
                        }
                    }
                    if(micalg[0].Length>0 && boundaryValue[0].Length>0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Null-aware byte comparison: two nulls are equal, a single null is not, and otherwise the
        /// lengths and every byte must match.
        /// </summary>
        public static bool BytesEqual(byte[] a, byte[] b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            else if (a == null || b == null)
            {
                return false;
            }
            else
            {
                if (a.Length != b.Length)
                {
                    return false;
                }
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Hashes the re-tagged signed attributes with the algorithm named by the digest algorithm
        /// identifier; a CryptographicException becomes a CodecException.
        /// </summary>
        private static byte[] HashAttributes(byte[] data, string algorithmOid)
        {
            try
            {
                return DigestHelper.q(OidHelper.U(algorithmOid), data);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw new CodecException(e);
            }
        }

        /// <summary>
        /// Looks at no more than the first 5000 bytes. Any byte below 43 other than 32, 13, 10 or
        /// 9, or any byte above 122, selects ByteArrayHelper.r; otherwise ByteArrayHelper.m
        /// converts the data. For example, a 0x00 in the first bytes selects r.
        /// </summary>
        private static byte[] DecodeSignature(byte[] data)
        {
            int limit = 5000;
            if(data.Length<5000)
            {
                limit=data.Length;
            }
            for(int i=0;i<limit;i++)
            {
                if(data[i]<43 && data[i]!=32 && data[i]!=13 && data[i]!=10 && data[i]!=9 || data[i]>122)
                {
                    return ByteArrayHelper.r(data);
                }
            }
            return ByteArrayHelper.m(data);
        }

        private void UpdateDigests(byte[] data)
        {
            UpdateDigests(data, 0, data.Length);
        }

        /// <summary>
        /// Feeds the same byte range to every digest that exists, so all of them see identical
        /// content; any failure becomes code 10220.
        /// </summary>
        private void UpdateDigests(byte[] data, int offset, int length)
        {
            try
            {
                if(md5Digest!=null)
                {
                    md5Digest.TransformBlock(data, offset, length, data, 0);
                }
                if(sha1Digest!=null)
                {
                    sha1Digest.TransformBlock(data, offset, length, data, 0);
                }
                if(sha256Digest!=null)
                {
                    sha256Digest.TransformBlock(data, offset, length, data, 0);
                }
                if(sha384Digest!=null)
                {
                    sha384Digest.TransformBlock(data, offset, length, data, 0);
                }
                if(sha512Digest!=null)
                {
                    sha512Digest.TransformBlock(data, offset, length, data, 0);
                }
                if(sha224Digest!=null)
                {
                    sha224Digest.TransformBlock(data, offset, length, data, 0);
                }
            }
            catch (Exception)
            {
                throw new CodecException(10220, "Unable to calculate message digest.");
            }
        }

        /// <summary>
        /// Finalises with an empty last block and returns what CryptoFactory.n gives for the
        /// digest; a digest that was never created returns null, and a failure becomes code 10220.
        /// </summary>
        private byte[] FinishDigest(System.Security.Cryptography.HashAlgorithm digest)
        {
            if (digest == null)
            {
                return null;
            }
            try
            {
                byte[] empty = new byte[0];
                digest.TransformFinalBlock(empty, 0, 0);
            }
            catch (Exception)
            {
                throw new CodecException(10220, "Unable to calculate message digest.");
            }

            return CryptoFactory.n(digest);
        }

        /// <summary>
        /// Applies two replacements in order: ProtocolBase.R becomes ProtocolBase.hox, then the
        /// byte run 13, 13, 10 becomes the same replacement. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static byte[] NormalizeLineBreaks(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }
            ByteComparer comparer = new ByteComparer();
            byte[] search = ProtocolBase.R;
            byte[] replacement = ProtocolBase.hox;
            comparer.m(data);
            comparer.K(search, replacement);
            byte[] doubleCarriageReturn = new byte[3] { (byte)13, (byte)13, (byte)10 };
            comparer.K(doubleCarriageReturn, replacement);
            return comparer.a();
        }

        /// <summary>
        /// Writes only when a sink exists, its Mk() level is at least the message level, and Mu()
        /// is true.
        /// </summary>
        private static void Log(LogSink log, int level, string category, string message)
        {
            if (log != null && log.Mk() >= level && log.Mu())
            {
                log.uO(level, message, category);
            }
        }
    }
}
