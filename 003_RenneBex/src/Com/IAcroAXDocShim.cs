using System.Runtime.InteropServices;

namespace RenneBex.Com
{
    /// <summary>
    /// Dispatch interface of the PDF viewer ActiveX control hosted by the PDF preview (only the members the
    /// preview uses; they are called late bound by name).
    /// </summary>
    [ComImport, Guid("3B813CE7-7C10-4F84-AD06-9DF76D97A9AA"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAcroAXDocShim
    {
        string src { get; set; }

        void setLayoutMode(string layoutMode);
    }
}
