/*
 * Declares the Excel application COM interface as an embedded interop type, which the runtime
 * matches to Excel's own interface by its GUID, and exposes only its Visible property.
 */
namespace Microsoft.Office.Interop.Excel {
 using System.Security;
 
 [System.Runtime.InteropServices.ComImportAttribute()]
 [System.Runtime.InteropServices.GuidAttribute("000208D5-0000-0000-C000-000000000046")]
 [System.Runtime.InteropServices.TypeIdentifierAttribute()]
 [System.Reflection.DefaultMemberAttribute("_Default")]
 public interface _Application {
  /// <summary>
  /// Both accessors carry the same dispatch id, so reading and writing Visible through late binding
  /// reach the same COM member.
  /// </summary>
  bool Visible {
   [System.Runtime.InteropServices.LCIDConversionAttribute(0)]
   [System.Runtime.InteropServices.DispIdAttribute(558)]
   get;
   [System.Runtime.InteropServices.LCIDConversionAttribute(0)]
   [System.Runtime.InteropServices.DispIdAttribute(558)]
   [param: System.Runtime.InteropServices.InAttribute()]
   set;
  }
 }
}
