/*
 * Turns an INSERT literal string into its stored text. inputCodec.f reads the text using the given
 * data type and scale into an object, and outputCodec.XH turns that object back into the returned
 * string. The constructor calls Xf(true) on both codecs once.
 */
using EvdeFen.Sql;
#pragma warning disable 419

namespace App.Licensing
{
    internal sealed class ValueConverter
    {
        public ValueConverter(ValueCodec outputCodec, ValueCodec inputCodec, int dataType, int scale)
        {
            this.outputCodec = outputCodec;
            this.outputCodec.Xf(true);
            this.inputCodec = inputCodec;
            this.inputCodec.Xf(true);
            this.dataType = dataType;
            this.scale = scale;
        }

        public string ConvertValue(string text)
        {
            object value = inputCodec.f(text, dataType, scale);

            string result = outputCodec.XH(value);

            return result;
        }

        /*
        **  private member declarations
        */
        private ValueCodec outputCodec;
        private ValueCodec inputCodec;
        private int dataType;
        private int scale;
    }
}
