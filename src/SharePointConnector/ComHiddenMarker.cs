/*
 * Empty class whose ComVisible(false) attribute keeps it hidden from COM.
 */
using System.Runtime.InteropServices;

namespace SharePointConnector
{
    [ComVisible(false)]
    class ComHiddenMarker
    {
    }
}
