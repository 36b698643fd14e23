/*
 * Defines four key components, each pairing a packet with its signatures: a user ID, a subkey
 * binding, a user attribute set and a key revocation. Signatures are mostly stored by loading
 * their raw bytes into new packet objects. AddRevocation and AddSignature are exceptions and keep
 * the object they are given. The verifying components share one state scheme. The constructors set
 * 1; a successful check sets 2; an empty signature sets 4; an issuer mismatch sets 0. States 2 and
 * 4 skip re-verification, and a failed check throws code 119. Clone methods rebuild copies through
 * the same loaders.
 */
using System;

namespace SharePointConnector
{
    internal sealed class UserIdentity : PgpKeyComponent, ICloneable
    {
        /// <summary>
        /// 1 when fresh or loaded, 2 after a verified self-signature, 4 when there is none.
        /// SetCertification can also copy in a caller-supplied value.
        /// </summary>
        private int state;

        private UserIdPacket userId = new UserIdPacket();

        private SignaturePacket signature = new SignaturePacket();

        /// <summary>
        /// certifications, certificationStates and certificationNotes are parallel.
        /// AddCertification adds one entry to each, so index i in all three describes the same
        /// certification.
        /// </summary>
        private CertificateList certifications = new CertificateList();

        private ByteBuffer certificationStates = new ByteBuffer();

        private StringPairList certificationNotes = new StringPairList();

        /// <summary>
        /// Not read by any method here except Clone, which copies it.
        /// </summary>
        private ByteBuffer extraData = new ByteBuffer();

        public UserIdentity()
        {
            state = 1;
            ((PacketData)this.signature).Reset();
        }

        public void SetUserId(UserIdPacket packet)
        {
            this.userId.Load(packet.GetRawData(), packet.GetRawLength());
            state = 1;
        }

        public UserIdPacket GetUserId()
        {
            return this.userId;
        }

        public string GetUserIdText()
        {
            return this.userId.GetText();
        }

        /// <summary>
        /// Returns 0 without a loaded self-signature. Otherwise it returns that signature's
        /// GetKeyExpiration value.
        /// </summary>
        public uint GetCreationTime()
        {
            if (PacketUtil.IsEmpty(this.signature))
            {
                return 0u;
            }
            return this.signature.GetKeyExpiration();
        }

        /// <summary>
        /// Writes the signature's preferred hash list, or the library default when no
        /// self-signature is loaded. ExportSecretKey and WriteFingerprint follow the same pattern
        /// for ciphers and compression.
        /// </summary>
        public void ExportPrimaryKey(ByteBuffer output)
        {
            if (!PacketUtil.IsEmpty(this.signature))
            {
                this.signature.WritePreferredHashes(output);
                return;
            }
            output.Append(CryptoUtil.GetDefaultHashPreferences());
        }

        public void ExportSecretKey(ByteBuffer output)
        {
            if (!PacketUtil.IsEmpty(this.signature))
            {
                this.signature.WritePreferredCiphers(output);
                return;
            }
            output.Append(CryptoUtil.GetDefaultCipherPreferences());
        }

        public void WriteFingerprint(ByteBuffer output)
        {
            if (!PacketUtil.IsEmpty(this.signature))
            {
                this.signature.WritePreferredCompression(output);
                return;
            }
            // Fallback when there is no signature: the first four bytes of ZeroPadding.
            output.Append(AlgorithmTables.ZeroPadding, 4);
        }

        public int GetKeyFlags()
        {
            if (PacketUtil.IsEmpty(this.signature))
            {
                return 0;
            }
            return this.signature.GetKeyFlags();
        }

        /// <summary>
        /// Returns 0 without a self-signature. Otherwise it returns the signature's GetFeatures
        /// value.
        /// </summary>
        public int GetKeyLength()
        {
            if (PacketUtil.IsEmpty(this.signature))
            {
                return 0;
            }
            return this.signature.GetFeatures();
        }

        public bool IsValid()
        {
            return !PacketUtil.IsEmpty(this.signature) && this.signature.CheckValidity();
        }

        /// <summary>
        /// If a self-signature is held and is newer than the incoming one, the incoming one is
        /// filed as an extra certification. Otherwise it replaces the self-signature and
        /// certificationState becomes the identity's state. Example: held created 200, incoming 100
        /// goes to the list; incoming 200 or 300 replaces. An empty incoming signature counts as
        /// older, so it is listed.
        /// </summary>
        public void SetCertification(SignaturePacket certification, int certificationState)
        {
            if (!PacketUtil.IsEmpty(this.signature) && HasLaterSignature(certification))
            {
                this.AddCertification(certification, certificationState);
                return;
            }
            state = certificationState;
            this.signature.Load(((PacketData)certification).GetRawData(), certification.GetRawLength());
        }

        /// <summary>
        /// The state is kept as one byte, so values above 255 lose their high bits. An empty note
        /// keeps the note list the same length as the other two.
        /// </summary>
        public void AddCertification(SignaturePacket certification, int certificationState)
        {
            SignaturePacket copy = new SignaturePacket();
            copy.Load(((PacketData)certification).GetRawData(), certification.GetRawLength());
            certifications.Add((object)copy);
            certificationStates.AppendByte((byte)(certificationState & 255));
            certificationNotes.Add("");
        }

        public bool IsNewerThan(UserIdentity other)
        {
            return HasLaterSignature(other.signature);
        }

        /// <summary>
        /// Returns false when nothing is held, and true when something is held but other is empty.
        /// Otherwise it compares creation times strictly, so equal times give false.
        /// </summary>
        public bool HasLaterSignature(SignaturePacket other)
        {
            if (PacketUtil.IsEmpty(this.signature))
            {
                return false;
            }
            if (PacketUtil.IsEmpty(other))
            {
                return true;
            }
            return this.signature.GetCreationTime() > other.GetCreationTime();
        }

        /// <summary>
        /// Appends to list without clearing it: the self-signature first, if present, then the
        /// extra certifications in the order they were added.
        /// </summary>
        public void GetCertifications(CertificateList list)
        {
            if (!PacketUtil.IsEmpty(this.signature))
            {
                list.Add((object)this.signature);
            }
            for (int index = 0; index < certifications.Count; index++)
            {
                PacketData packet = (PacketData)certifications[index];
                list.Add((object)packet);
            }
        }

        /// <summary>
        /// Any state other than 2 or 4 triggers a check, including values copied in by
        /// SetCertification. Only the self-signature is verified against key over the user ID; the
        /// extra certifications are not checked here.
        /// </summary>
        public void VerifyUserIdSignature(KeyPacket key)
        {
            if (state != 2 && state != 4)
            {
                if (PacketUtil.IsEmpty(this.signature))
                {
                    state = 4;
                    return;
                }
                if (!this.signature.Verify(key, (PacketData)this.userId))
                {
                    throw new CodecException(119, "UserId signature is not valid!");
                }
                state = 2;
            }
        }

        /// <summary>
        /// On the fresh copy SetCertification always takes the replace branch, because the copy
        /// holds no signature yet, so the signature and the state carry over. Certifications are
        /// reloaded into new packets, and the state bytes, notes and extra data are copied
        /// alongside.
        /// </summary>
        public override object Clone()
        {
            UserIdentity copy = new UserIdentity();
            copy.SetUserId(this.userId);
            copy.SetCertification(this.signature, state);
            for (int index = 0; index < certifications.Count; index++)
            {
                SignaturePacket certificationCopy = new SignaturePacket();
                SignaturePacket certification = (SignaturePacket)certifications[index];
                certificationCopy.Load(((PacketData)certification).GetRawData(), certification.GetRawLength());
                copy.certifications.Add((object)certificationCopy);
            }
            copy.certificationStates.SetBytes(certificationStates.GetBytes(), certificationStates.GetLength());
            for (int i = 0; i < certificationNotes.GetCount(); i++)
            {
                copy.certificationNotes.Add(certificationNotes.GetKey(i), certificationNotes.GetValue(i));
            }
            copy.extraData.SetBytes(extraData.GetBytes(), extraData.GetLength());
            return copy;
        }
    }

    /// <summary>
    /// Pairs a subkey packet with its binding signature and a list of revocation signatures. key
    /// stays null until SetKeyPacket, CopyFrom or CopyTo sets it, and the key-based methods need it
    /// to be set.
    /// </summary>
    internal sealed class SubkeyBinding : PgpKeyComponent, ICloneable
    {
        private KeyPacket key;

        private int state;

        private SignaturePacket binding = new SignaturePacket();

        private CertificateList revocations = new CertificateList();

        private ByteBuffer fingerprintText = new ByteBuffer();

        private ByteBuffer keyHexText = new ByteBuffer();

        public SubkeyBinding()
        {
            state = 1;
            ((PacketData)this.binding).Reset();
            key = null;
        }

        /// <summary>
        /// Tag 7 gets a secret subkey object and any other tag a public one; the input packet's
        /// data is then copied in.
        /// </summary>
        public void SetKeyPacket(KeyPacket packet)
        {
            if (packet.GetTag() == 7)
            {
                key = new SecretSubkeyPacket();
            }
            else
            {
                key = new PublicSubkeyPacket();
            }
            key.CopyFrom(packet);
        }

        public KeyPacket GetKeyPacket()
        {
            return key;
        }

        public void SetBinding(SignaturePacket signature)
        {
            this.binding.Load(((PacketData)signature).GetRawData(), signature.GetRawLength());
        }

        public bool IsBindingExpired()
        {
            return this.binding.CheckValidity();
        }

        public int GetKeyFlags()
        {
            return this.binding.GetKeyFlags();
        }

        public void AddRevocation(SignaturePacket signature)
        {
            revocations.Add((object)signature);
        }

        public void GetSignatures(CertificateList list)
        {
            if (!PacketUtil.IsEmpty(this.binding))
            {
                list.Add((object)this.binding);
            }
            for (int index = 0; index < revocations.Count; index++)
            {
                PacketData packet = (PacketData)revocations[index];
                list.Add((object)packet);
            }
        }

        /// <summary>
        /// Encodes the key ID into a text buffer that is cleared and reused on every call.
        /// GetKeyHex does the same with the key's fingerprint bytes.
        /// </summary>
        public string GetFingerprint()
        {
            fingerprintText.Clear();
            ByteBuffer buffer = new ByteBuffer();
            key.WriteKeyId(buffer);
            CryptoUtil.AppendEncoded(buffer.GetBytes(), buffer.GetLength(), fingerprintText);
            return fingerprintText.GetText();
        }

        public void SignData(string text, ByteBuffer output)
        {
            key.SignData(text, output);
        }

        public string GetKeyHex()
        {
            keyHexText.Clear();
            ByteBuffer buffer = new ByteBuffer();
            key.WriteFingerprint(buffer);
            CryptoUtil.AppendEncoded(buffer.GetBytes(), buffer.GetLength(), keyHexText);
            return keyHexText.GetText();
        }

        public int GetAlgorithm()
        {
            return key.GetAlgorithm();
        }

        /// <summary>
        /// Returns the key's creation time in milliseconds. IsExpired uses it as the start of the
        /// lifetime.
        /// </summary>
        public long GetExpirationTime()
        {
            return key.GetCreationMillis();
        }

        /// <summary>
        /// Returns the binding's GetKeyExpiration value, which IsExpired reads as a lifetime in
        /// seconds.
        /// </summary>
        public uint GetCreationTime()
        {
            return this.binding.GetKeyExpiration();
        }

        /// <summary>
        /// The first 8 bytes of the primary key's ID must match the binding's issuer, or the state
        /// becomes 0 without any error. The binding is then verified over the primary key and
        /// subkey. Each revocation from the same issuer must verify too, while revocations from
        /// other issuers are skipped. Any failed check throws 119.
        /// </summary>
        public void VerifySubkeyBinding(KeyPacket primaryKey)
        {
            if (state != 2 && state != 4)
            {
                if (PacketUtil.IsEmpty(this.binding))
                {
                    state = 4;
                    return;
                }
                ByteBuffer keyId = new ByteBuffer();
                primaryKey.WriteKeyId(keyId);
                if (!keyId.Matches(this.binding.GetIssuerKeyId(), 8))
                {
                    state = 0;
                    return;
                }
                if (!this.binding.Verify(primaryKey, (PacketData)key))
                {
                    throw new CodecException(119, "Subkey signature is not valid!");
                }
                for (int index = 0; index < revocations.Count; index++)
                {
                    SignaturePacket revocation = (SignaturePacket)revocations[index];
                    if (keyId.Matches(revocation.GetIssuerKeyId(), 8) && !revocation.Verify(primaryKey, (PacketData)key))
                    {
                        throw new CodecException(119, "Subkey signature is not valid!");
                    }
                }
                state = 2;
            }
        }

        /// <summary>
        /// Returns true as soon as any stored revocation has signature type 40.
        /// </summary>
        public bool HasEncryptionFlag()
        {
            for (int index = 0; index < revocations.Count; index++)
            {
                if (((SignaturePacket)revocations[index]).GetSignatureType() == 40)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A lifetime of 0 or less never expires. Example: created at 1,000,000 ms with a lifetime
        /// of 3600 expires once the clock passes 4,600,000 ms.
        /// </summary>
        public bool IsExpired()
        {
            long created = GetExpirationTime();
            long lifetime = GetCreationTime();
            return lifetime > 0L && CryptoUtil.GetCurrentTimeMillis() > created + lifetime * 1000L;
        }

        /// <summary>
        /// Whenever the source has a key, this builds a secret subkey from the source's public part
        /// plus key material loaded from keyText, whatever the source key's tag. Revocations are
        /// added to this object's existing list rather than replacing it.
        /// </summary>
        public void CopyFrom(SubkeyBinding source, string keyText)
        {
            state = source.state;
            if (source.key != null)
            {
                key = new SecretSubkeyPacket();
                SecretSubkeyPacket secretKey = (SecretSubkeyPacket)(object)key;
                secretKey.CopyPublicFrom(source.key);
                secretKey.LoadExternalKey(keyText);
            }
            this.SetBinding(source.binding);
            for (int index = 0; index < source.revocations.Count; index++)
            {
                SignaturePacket copy = new SignaturePacket();
                SignaturePacket revocation = (SignaturePacket)source.revocations[index];
                copy.Load(((PacketData)revocation).GetRawData(), revocation.GetRawLength());
                revocations.Add((object)copy);
            }
        }

        public override object Clone()
        {
            SubkeyBinding copy = new SubkeyBinding();
            CopyTo(copy, false);
            return copy;
        }

        /// <summary>
        /// A secret subkey (tag 7) with publicOnly set is reduced to a public subkey holding only
        /// the public part; otherwise the whole key is copied. A null source key leaves target.key
        /// unchanged. Revocations are appended to the target's list.
        /// </summary>
        public void CopyTo(SubkeyBinding target, bool publicOnly)
        {
            target.state = state;
            if (key != null)
            {
                if (key.GetTag() == 7)
                {
                    if (publicOnly)
                    {
                        target.key = new PublicSubkeyPacket();
                        target.key.CopyPublicFrom(key);
                    }
                    else
                    {
                        target.key = new SecretSubkeyPacket();
                        target.key.CopyFrom((SecretSubkeyPacket)(object)key);
                    }
                }
                else
                {
                    target.key = new PublicSubkeyPacket();
                    target.key.CopyFrom(key);
                }
            }
            target.SetBinding(this.binding);
            for (int index = 0; index < revocations.Count; index++)
            {
                SignaturePacket copy = new SignaturePacket();
                SignaturePacket revocation = (SignaturePacket)revocations[index];
                copy.Load(((PacketData)revocation).GetRawData(), revocation.GetRawLength());
                target.revocations.Add((object)copy);
            }
        }
    }

    internal sealed class UserAttributeSet : PgpKeyComponent, ICloneable
    {
        private UserAttributePacket attributes = new UserAttributePacket();

        private CertificateList signatures = new CertificateList();

        public UserAttributeSet()
        {
            this.attributes.Reset();
        }

        internal void SetAttributes(UserAttributePacket packet)
        {
            this.attributes.Load(packet.GetRawData(), packet.GetRawLength());
        }

        public UserAttributePacket GetAttributes()
        {
            return this.attributes;
        }

        /// <summary>
        /// Keeps the given object itself. Clone is where signatures are reloaded into new packets.
        /// </summary>
        public void AddSignature(SignaturePacket signature)
        {
            signatures.Add((object)signature);
        }

        /// <summary>
        /// Appends every stored signature to list in insertion order, without clearing list first.
        /// </summary>
        public void GetSignatures(CertificateList list)
        {
            for (int index = 0; index < signatures.Count; index++)
            {
                PacketData packet = (PacketData)signatures[index];
                list.Add((object)packet);
            }
        }

        public override object Clone()
        {
            UserAttributeSet copy = new UserAttributeSet();
            copy.SetAttributes(this.attributes);
            for (int index = 0; index < signatures.Count; index++)
            {
                SignaturePacket signatureCopy = new SignaturePacket();
                SignaturePacket signature = (SignaturePacket)signatures[index];
                signatureCopy.Load(((PacketData)signature).GetRawData(), signature.GetRawLength());
                copy.signatures.Add((object)signatureCopy);
            }
            return copy;
        }
    }

    internal sealed class KeyRevocation : PgpKeyComponent, ICloneable
    {
        private int state;

        private KeyPacket key = new KeyPacket();

        private SignaturePacket signature = new SignaturePacket();

        private ByteBuffer signatureText = new ByteBuffer();

        private ByteBuffer keyIdText = new ByteBuffer();

        public KeyRevocation()
        {
            state = 1;
            ((PacketData)this.signature).Reset();
            ((PacketData)key).Reset();
        }

        /// <summary>
        /// A null packet leaves the held key as it was. Resetting state to 1 makes the next
        /// VerifyRevocationSignature check the new signature.
        /// </summary>
        internal void SetRevocation(KeyPacket packet, SignaturePacket revocation)
        {
            if (packet != null)
            {
                key.Load(packet.GetRawData(), packet.GetRawLength());
            }
            this.signature.Load(((PacketData)revocation).GetRawData(), revocation.GetRawLength());
            state = 1;
        }

        /// <summary>
        /// True only when the signature type is 32.
        /// </summary>
        public bool IsKeyCompromised()
        {
            return this.signature.GetSignatureType() == 32;
        }

        public SignaturePacket GetSignature()
        {
            return this.signature;
        }

        public string GetSignatureHex()
        {
            signatureText.Clear();
            ByteBuffer buffer = new ByteBuffer();
            buffer.AppendValue(this.signature.GetSignatureValue());
            CryptoUtil.AppendEncoded(buffer.GetBytes(), buffer.GetLength(), signatureText);
            return signatureText.GetText();
        }

        public void SetState(int value)
        {
            state = value;
        }

        /// <summary>
        /// Appends exactly 8 bytes of the issuer key ID. GetSignatureBase64 encodes the same 8
        /// bytes as text.
        /// </summary>
        public void WriteSignature(ByteBuffer output)
        {
            output.Append(this.signature.GetIssuerKeyId(), 8);
        }

        public string GetSignatureBase64()
        {
            keyIdText.Clear();
            CryptoUtil.AppendEncoded(this.signature.GetIssuerKeyId(), 8, keyIdText);
            return keyIdText.GetText();
        }

        public int GetSignatureType()
        {
            return this.signature.GetRevocationCode();
        }

        public void WriteKeyId(ByteBuffer output)
        {
            output.Write(this.signature.GetRevocationReason());
        }

        public void VerifyRevocation(string text, ByteBuffer output)
        {
            key.SignData(text, output);
        }

        /// <summary>
        /// True when the signature's creation time is strictly greater than time. For example,
        /// created 500 with time 400 gives true.
        /// </summary>
        public bool IsOlderThan(long time)
        {
            return this.signature.GetCreationTime() > time;
        }

        /// <summary>
        /// Checks the issuer first: a match with the primary key's 8-byte ID leads to verification
        /// over the primary key and held key, and a failure throws 119. A mismatch sets the state
        /// to 0 without verifying.
        /// </summary>
        public void VerifyRevocationSignature(KeyPacket primaryKey)
        {
            if (state != 2 && state != 4)
            {
                if (PacketUtil.IsEmpty(this.signature))
                {
                    state = 4;
                    return;
                }
                ByteBuffer keyId = new ByteBuffer();
                primaryKey.WriteKeyId(keyId);
                if (keyId.Matches(this.signature.GetIssuerKeyId(), 8))
                {
                    if (!this.signature.Verify(primaryKey, (PacketData)key))
                    {
                        throw new CodecException(119, "Revocation signature is not valid!");
                    }
                    state = 2;
                    return;
                }
                state = 0;
            }
        }

        public override object Clone()
        {
            KeyRevocation copy = new KeyRevocation();
            // SetRevocation resets the copy's state to 1, so SetState afterwards restores this
            // object's state.
            copy.SetRevocation(key, this.signature);
            copy.SetState(state);
            return copy;
        }
    }
}
