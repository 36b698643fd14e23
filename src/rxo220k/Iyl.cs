/*
 * Holds declaration defaults: version "1.0", encoding "utf-8" and standalone set to true; Clone
 * returns a shallow copy.
 */
using System;
namespace rxo220k {
    class Iyl : SharePointConnector.CloneableBase {
        private String version = "1.0";
        private String encoding = "utf-8";
        private bool standalone = true;
        public Iyl() {
        }
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
