/*
 * Runs an HTTP call through a fixed sequence and collects the response body, which can be read
 * back as text or bytes. Subclasses supply PrepareRequest and FinishRequest, which run before and
 * after call.y(method). Incoming data arrives through WriteChunk, which appends it to Body. A
 * ParseException raised while appending is kept in Error and is rethrown by ReadString and
 * ReadBytes.
 */
using SharePointConnector;
using System.Data.Common;
using System.Linq;

namespace SharePointConnector {
internal abstract class RequestClientBase {
   protected internal ParseException Error;
   /// <summary>
   /// Holds the data appended by WriteChunk until ReadString or ReadBytes reads it.
   /// </summary>
   protected internal ByteBuilder Body;

   protected internal abstract void PrepareRequest(HttpCall call) ;

   protected internal abstract void FinishRequest(HttpCall call) ;

   public RequestClientBase() {
      this.Body = new ByteBuilder();
   }

   public string Send(HttpCall call, string method) {
      return this.ExecuteMethod(call, method, ((string) null));
   }

   /// <summary>
   /// Send, Post and Get all end here with a null encoding, so ReadString lets the body decode
   /// itself.
   /// </summary>
   public string ExecuteMethod(HttpCall call, string method, string encoding) {
      this.PrepareRequest(call);
      call.y(method);
      this.FinishRequest(call);
      return this.ReadString(encoding);
   }

   /// <summary>
   /// Runs the same prepare, call and finish sequence as ExecuteMethod, but returns the collected
   /// bytes without decoding them.
   /// </summary>
   public byte[] FetchBytes(HttpCall call, string method) {
      this.PrepareRequest(call);
      call.y(method);
      this.FinishRequest(call);
      return this.ReadBytes();
   }

   public string Post(HttpCall call) {
      return this.ExecuteMethod(call, "POST", ((string) null));
   }

   public string Get(HttpCall call) {
      return this.ExecuteMethod(call, "GET", ((string) null));
   }

   public string ReadText() {
      return this.ReadString((string) null);
   }

   /// <summary>
   /// A stored collection error is rethrown before any decoding. When AttributeMatcher.IsNullOrEmpty accepts
   /// the encoding, the body decodes itself; otherwise the given encoding is applied first.
   /// </summary>
   public string ReadString(string encoding) {
      if (this.Error != null) {
         throw this.Error;
      } else if (AttributeMatcher.IsNullOrEmpty(encoding)) {
         return this.Body.ExtractCompleteText();
      } else {
         this.Body.SetEncoding(encoding);
         return this.Body.GetEncodedString();
      }
   }

   public byte[] ReadBytes() {
      if (this.Error != null) {
         throw this.Error;
      } else {
         return this.Body.ToArray();
      }
   }

   public void NotifyCodeText(int code, string text) {
   }

   public void NotifyFieldAdded(string name, int index, string value) {
   }

   public void NotifyEvent(int code, string text) {
   }

   public void NotifyCode(int code) {
   }

   public void NotifyMessage(int code, string message) {
   }

   public virtual void OnRedirect(string location, string target) {
   }

   public void NotifyDetail(int code, string name, string detail) {
   }

   public void SetFlags(string name, bool[] flags) {
   }

   public void AddParameter(string name, string value, string fileName, string contentType, string encoding, bool isFile) {
   }

   public void WriteMultipart(byte[] data, string name, string fileName, string contentType, bool[] flags) {
   }

   public void SetContentType(string contentType) {
   }

   public void SetTimeout(int timeout) {
   }

   public void AddCookie(string name, int index, string value) {
   }

   public virtual void WriteChunk(int kind, byte[] buffer, int offset, int count) {
      // Only kind 1 chunks are stored. Once Error is set, later chunks are dropped, so Body keeps
      // what it held when the failure happened.
      if (kind == 1 && this.Error == null) {
         try {
            this.Body.AppendRange(buffer, offset, count);
         } catch (ParseException ex) {
            // The exception is kept instead of thrown here, so the read methods raise it when the
            // caller asks for the result.
            this.Error = ex;
         }

      }
   }
}
}
