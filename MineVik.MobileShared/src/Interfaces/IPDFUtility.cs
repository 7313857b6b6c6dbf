/*
 * PDF signing contract and its models. Callers pass the document as a Stream, and each operation
 * that alters it returns a MemoryStream, so one step's output can feed the next.
 * GetRequiredSignatures yields RequiredSignature entries for one SignerRole, each with a
 * PDFRectangle area; HighlightPDFAreas and SignAndHighlightPDF accept these entries. Signature
 * entries carry the signature bytes, and the signing calls also take a date with its format
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Interfaces
{
    public class PDFInfo{
        public int NumPages { get; set; }
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
    }

    public class PDFRectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public enum SignerRole{
        Patient,
        ResponsibleParty,
        Staff,
        Provider
    }

    public enum SignatureType{
        Initials,
        Signature
    }

    /// <summary>
    /// Fields shared by required and captured signatures: unsigned Page, Index and GlobalIndex,
    /// plus the signer role and whether the entry is initials or a full signature.
    /// </summary>
    public class BaseSignature{
        public uint Page { get; set; }
        public uint Index { get; set; }
        public uint GlobalIndex { get; set; }
        public SignerRole SignerRole { get; set; }
        public SignatureType SignatureType { get; set; }
    }

    public class Signature:BaseSignature{
        public byte[] SignatureData { get; set; }
    }

    public class RequiredSignature : BaseSignature
    {
        public PDFRectangle Rectangle { get; set; }
    }

    public interface IPDFUtility
    {
        bool HasTokens (Stream pdf_data);
        PDFInfo GetPDFInfo (Stream pdf_data);
        MemoryStream SignAndHighlightPDF (Stream pdf_data, List<Signature> signatures, DateTime date, string date_format, List<RequiredSignature> areas);
        MemoryStream HighlightPDFAreas (Stream pdf_data, List<RequiredSignature> areas);
        MemoryStream IndexSignatureTokens (Stream pdf_data);
        MemoryStream CoverSignatureTokens (Stream pdf_data);

        List<RequiredSignature> GetRequiredSignatures (Stream pdf_data, SignerRole role);
        MemoryStream GetSignedPDF (Stream pdf_data, List<Signature> signatures,DateTime date,string date_format);
        MemoryStream ClosePDFSignatures (Stream pdf_data, List<Signature> signatures);
    }

    /// <summary>
    /// Width and height as public fields rather than properties; IImageEditing.GetImageDimensions
    /// returns this type.
    /// </summary>
    public class ImageDimensions{
        public double Width;
        public double Height;
    }
}
