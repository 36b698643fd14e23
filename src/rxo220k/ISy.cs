/*
 * Wraps a generic dictionary with a key check g and a setter y, whose indexer assignment adds a
 * key or overwrites its value.
 */
using System.Collections.Generic;

namespace rxo220k {
    class ISy<TKey,TValue>{
        private System.Collections.Generic.Dictionary<TKey, TValue> map;

        public ISy(){
            map=new System.Collections.Generic.Dictionary<TKey, TValue>();
        }

        public bool g(TKey key){
            return map.ContainsKey(key);
        }

        public void y(TKey key,TValue value){
            map[key]=value;
        }
    }
}
