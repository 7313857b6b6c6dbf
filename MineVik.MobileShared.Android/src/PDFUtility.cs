/*
 * Works with form PDFs that contain text placeholders of the form <%RoleTypeCapture%>, where the
 * role is Patient, ResponsibleParty, Staff or Provider and the type is Signature or Initials. The
 * class is registered with the Xamarin.Forms dependency service as the Android IPDFUtility.
 * InsertIndexedClientTokens hides each placeholder under a white box and writes an invisible
 * "!%...N%!" index token, numbered per kind across the whole document. GetRequiredSignatures lists
 * the placeholders a role still has to sign. GetSignedPDF and SignAndHighlightPDF find the index
 * token for each Signature's GlobalIndex and draw its JPEG and a timestamp there. GetSignedPDF
 * also writes an invisible closed token "<%...N%>" carrying the per-page Index, and
 * GetRequiredSignatures treats any placeholder with such a token as done.
 */
using MineVik.MobileShared.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xfinium.Pdf;
using Xfinium.Pdf.Content;
using Xfinium.Pdf.Graphics;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.PDFUtility))]
namespace MineVik.MobileShared.Android
{
    /// <summary>
    /// Holds no fields beyond the eight name constants, so calls don't affect each other. Each
    /// method loads its own PdfFixedDocument from the stream it is given, and all progress between
    /// calls is carried in the PDF text itself as index and closed tokens.
    /// </summary>
    public class PDFUtility : IPDFUtility
    {
        /// <summary>
        /// Each constant is the inner part of one placeholder kind. The branches below test for
        /// them with Contains, which works only because no name is a substring of another. A new
        /// kind needs a new constant, counters in each method, and a branch in both token
        /// generators.
        /// </summary>
        private const string PATIENT_SIGN = "PatientSignatureCapture";
        private const string PATIENT_INITIAL = "PatientInitialsCapture";
        private const string RESPONSIBLE_SIGN = "ResponsiblePartySignatureCapture";
        private const string RESPONSIBLE_INITIAL = "ResponsiblePartyInitialsCapture";
        private const string STAFF_SIGN = "StaffSignatureCapture";
        private const string STAFF_INITIAL = "StaffInitialsCapture";
        private const string PROVIDER_SIGN = "ProviderSignatureCapture";
        private const string PROVIDER_INITIAL = "ProviderInitialsCapture";

        /// <summary>
        /// Reads the page count and the size of the first page only, so later pages of a different
        /// size are not reflected. There is no try here, so a stream that isn't a readable PDF
        /// throws from the constructor to the caller.
        /// </summary>
        public PDFInfo GetPDFInfo(Stream pdf_data)
        {
            PDFInfo pdf_info = new PDFInfo();

            PdfFixedDocument pdf = new PdfFixedDocument(pdf_data);
            if (pdf != null)
            {
                var num_pages = pdf.Pages.Count;
                pdf_info.NumPages = num_pages;
                // get the first page
                if (num_pages >= 1)
                {
                    pdf_info.PageWidth = pdf.Pages.First().Width;
                    pdf_info.PageHeight = pdf.Pages.First().Height;
                }
            }
            return pdf_info;
        }

        /// <summary>
        /// Marks every open placeholder with an invisible client index token and whites it out. If
        /// anything throws, it returns the input bytes instead, read from the stream's start when
        /// the stream can seek.
        /// </summary>
        public MemoryStream InsertIndexedClientTokens(Stream pdf_data)
        {
            // These counters live outside the page loop, so numbering runs across the whole
            // document for each kind. Two patient signatures on page 1 become ...Capture0 and
            // ...Capture1, and one on page 2 becomes ...Capture2. GetRequiredSignatures rebuilds
            // the same numbers as GlobalIndex, and the signing methods look tokens up by them, so
            // all of these must visit placeholders in the same page and search order.
            int patient_signature_index = 0;
            int patient_initial_index = 0;
            int responsible_signature_index = 0;
            int responsible_initial_index = 0;
            int staff_signature_index = 0;
            int staff_initial_index = 0;
            int provider_signature_index = 0;
            int provider_initial_index = 0;

            MemoryStream ms = new MemoryStream();

            // The document is loaded before the try, so a stream that fails to parse throws to the
            // caller instead of taking the fallback copy below.
            PdfFixedDocument document = new PdfFixedDocument(pdf_data);
            try
            {
                foreach (PdfPage pdf_page in document.Pages)
                {
                    PdfContentExtractor pdf_extractor = new PdfContentExtractor(pdf_page);
                    PdfTextSearchResultCollection result1 = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture%>", PdfTextSearchOptions.UseRegularExpression);
                    // Finds the index tokens this method drew on an earlier run, so a rerun can
                    // tell which placeholders are already numbered.
                    PdfTextSearchResultCollection already_marked_results = pdf_extractor.SearchText("!%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture\\d+%!", PdfTextSearchOptions.UseRegularExpression);
                    if (result1.Any())
                    {
                        // Equal counts mean every placeholder on this page already has its index
                        // token, so the page is left as it is. Its placeholders then do not
                        // advance the counters.
                        if (!result1.Count.Equals(already_marked_results.Count))
                        {
                            // some tokens have already been represented
                            List<string> added_tokens = new List<string>();
                            // Tokens already on the page are collected so that a rerun on a partly
                            // indexed file doesn't draw a second copy of the same token.
                            added_tokens.AddRange(already_marked_results.Select(x => x.Text).ToList());
                            // The regex guarantees that each result hits one of the eight
                            // branches, so tag is never left empty. The counter advances even when
                            // the tag already exists, which keeps the numbers aligned with the
                            // earlier run.
                            foreach (PdfTextSearchResult text in result1)
                            {
                                string tag = string.Empty;
                                string open_tag = "!%";
                                string close_tag = "%!";
                                if (text.Text.Contains(PATIENT_SIGN))
                                {
                                    tag = open_tag + PATIENT_SIGN + patient_signature_index++ + close_tag;
                                }
                                else if (text.Text.Contains(PATIENT_INITIAL))
                                {
                                    tag = open_tag + PATIENT_INITIAL + patient_initial_index++ + close_tag;
                                }
                                else if (text.Text.Contains(RESPONSIBLE_SIGN))
                                {
                                    tag = open_tag + RESPONSIBLE_SIGN + responsible_signature_index++ + close_tag;
                                }
                                else if (text.Text.Contains(RESPONSIBLE_INITIAL))
                                {
                                    tag = open_tag + RESPONSIBLE_INITIAL + responsible_initial_index++ + close_tag;
                                }
                                else if (text.Text.Contains(STAFF_SIGN))
                                {
                                    tag = open_tag + STAFF_SIGN + staff_signature_index++ + close_tag;
                                }
                                else if (text.Text.Contains(STAFF_INITIAL))
                                {
                                    tag = open_tag + STAFF_INITIAL + staff_initial_index++ + close_tag;
                                }
                                else if (text.Text.Contains(PROVIDER_SIGN))
                                {
                                    tag = open_tag + PROVIDER_SIGN + provider_signature_index++ + close_tag;
                                }
                                else if (text.Text.Contains(PROVIDER_INITIAL))
                                {
                                    tag = open_tag + PROVIDER_INITIAL + provider_initial_index++ + close_tag;
                                }
                                if (!added_tokens.Contains(tag))
                                {
                                    // Only the first fragment is used, both to place the token and
                                    // to size the white box.
                                    var textFrags = text.TextFragments[0];
                                    // The invisible token is the text the signing methods search
                                    // for later. The white box hides the visible placeholder, but
                                    // the placeholder text stays in the page, so the
                                    // open-placeholder search still finds it.
                                    DrawInvisibleToken(pdf_page, textFrags, tag);
                                    DrawOverFragment(pdf_page, textFrags);
                                }
                            }
                        }
                    }
                    // Called for every page, whether or not anything was drawn on it, so that the
                    // drawings reach the saved document.
                    pdf_page.Graphics.CompressAndClose();
                }
                // Saving happens only after every page is closed, and a failure while saving also
                // takes the fallback.
                document.Save(ms);
            }
            catch (Exception)
            {
                // Discards any partial output before copying the input, so the result is either
                // the fully processed document or the original bytes. A stream that can't seek is
                // copied from wherever its position currently is.
                ms.SetLength(0);
                if (pdf_data.CanSeek)
                {
                    pdf_data.Position = 0;
                }
                pdf_data.CopyTo(ms);
            }
            return ms;
        }

        /// <summary>
        /// Lists the placeholders the given role may sign that have no closed token yet. Patient
        /// sees only patient placeholders, and ResponsibleParty also sees its own. Staff and
        /// Provider each see all eight kinds, including each other's. Any exception ends the scan
        /// and returns whatever was collected before it, which is an empty list if the stream can't
        /// be loaded.
        /// </summary>
        public List<RequiredSignature> GetRequiredSignatures(Stream pdf_data, SignerRole role)
        {
            // Document-wide counters, numbered the same way as in InsertIndexedClientTokens,
            // supply GlobalIndex. The page_ counters inside the loop restart at zero on every page
            // and supply Index, which is the number the closed tokens carry.
            uint patient_signature_index = 0;
            uint patient_initial_index = 0;
            uint responsible_signature_index = 0;
            uint responsible_initial_index = 0;
            uint staff_signature_index = 0;
            uint staff_initial_index = 0;
            uint provider_signature_index = 0;
            uint provider_initial_index = 0;

            // Holds the sum of the heights of all earlier pages. Adding it to Y puts every
            // rectangle in one tall coordinate space with the pages stacked: if page 1 is 792
            // high, a placeholder at Y 100 on page 2 reports Y 892.
            double page_offset = 0;

            List<RequiredSignature> result = new List<RequiredSignature>();
            try
            {
                PdfFixedDocument document = new PdfFixedDocument(pdf_data);
                // Starts at 1, the same numbering that the signing methods compare against
                // Signature.Page.
                uint page_number = 1;
                foreach (PdfPage pdf_page in document.Pages)
                {
                    uint page_patient_signature_index = 0;
                    uint page_patient_initial_index = 0;
                    uint page_responsible_signature_index = 0;
                    uint page_responsible_initial_index = 0;
                    uint page_staff_signature_index = 0;
                    uint page_staff_initial_index = 0;
                    uint page_provider_signature_index = 0;
                    uint page_provider_initial_index = 0;

                    PdfContentExtractor pdf_extractor = new PdfContentExtractor(pdf_page);
                    PdfTextSearchResultCollection result1 = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture%>", PdfTextSearchOptions.UseRegularExpression);
                    // Unlike the other methods, this one searches for closed tokens, the
                    // "<%...N%>" form written by GetSignedPDF, not for index tokens.
                    PdfTextSearchResultCollection already_marked_results = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture\\d+%>", PdfTextSearchOptions.UseRegularExpression);
                    if (result1.Any())
                    {
                        foreach (PdfTextSearchResult text in result1)
                        {
                            // The rectangle is computed for every placeholder, even when the role
                            // check below skips it.
                            var rectange = GetRectangle(text, page_offset);

                            if (role == SignerRole.Patient || role == SignerRole.ResponsibleParty || role == SignerRole.Staff || role == SignerRole.Provider)
                            {
                                if (text.Text.Contains(PATIENT_SIGN))
                                {
                                    // Closed tokens are matched by the per-page index. The second
                                    // patient signature on a page counts as done when
                                    // <%PatientSignatureCapture1%> is on that same page.
                                    string matchingClosing = string.Format("<%PatientSignatureCapture{0}%>", page_patient_signature_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_patient_signature_index, GlobalIndex = patient_signature_index, SignerRole = SignerRole.Patient, SignatureType = SignatureType.Signature, Rectangle = rectange });
                                    }
                                    // Both counters advance whether or not an entry is added, so
                                    // later placeholders keep the same numbers they were given
                                    // during indexing.
                                    page_patient_signature_index++;
                                    patient_signature_index++;
                                }
                                else if (text.Text.Contains(PATIENT_INITIAL))
                                {
                                    string matchingClosing = string.Format("<%PatientInitialsCapture{0}%>", page_patient_initial_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_patient_initial_index, GlobalIndex = patient_initial_index, SignerRole = SignerRole.Patient, SignatureType = SignatureType.Initials, Rectangle = rectange });
                                    }
                                    page_patient_initial_index++;
                                    patient_initial_index++;
                                }
                            }
                            // These are separate ifs rather than else-ifs, because a wider role
                            // must also reach the kinds checked in the earlier blocks. A
                            // placeholder text still matches at most one Contains test across the
                            // three blocks.
                            if (role == SignerRole.ResponsibleParty || role == SignerRole.Staff || role == SignerRole.Provider)
                            {
                                if (text.Text.Contains(RESPONSIBLE_SIGN))
                                {
                                    string matchingClosing = string.Format("<%ResponsiblePartySignatureCapture{0}%>", page_responsible_signature_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_responsible_signature_index, GlobalIndex = responsible_signature_index, SignerRole = SignerRole.ResponsibleParty, SignatureType = SignatureType.Signature, Rectangle = rectange });
                                    }
                                    page_responsible_signature_index++;
                                    responsible_signature_index++;
                                }
                                else if (text.Text.Contains(RESPONSIBLE_INITIAL))
                                {
                                    string matchingClosing = string.Format("<%ResponsiblePartyInitialsCapture{0}%>", page_responsible_initial_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_responsible_initial_index, GlobalIndex = responsible_initial_index, SignerRole = SignerRole.ResponsibleParty, SignatureType = SignatureType.Initials, Rectangle = rectange });
                                    }
                                    page_responsible_initial_index++;
                                    responsible_initial_index++;
                                }
                            }
                            // Staff and Provider share this block, so either role gets both the
                            // staff and the provider entries.
                            if (role == SignerRole.Staff || role == SignerRole.Provider)
                            {
                                if (text.Text.Contains(STAFF_SIGN))
                                {
                                    string matchingClosing = string.Format("<%StaffSignatureCapture{0}%>", page_staff_signature_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_staff_signature_index, GlobalIndex = staff_signature_index, SignerRole = SignerRole.Staff, SignatureType = SignatureType.Signature, Rectangle = rectange });
                                    }
                                    page_staff_signature_index++;
                                    staff_signature_index++;
                                }
                                else if (text.Text.Contains(STAFF_INITIAL))
                                {
                                    string matchingClosing = string.Format("<%StaffInitialsCapture{0}%>", page_staff_initial_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_staff_initial_index, GlobalIndex = staff_initial_index, SignerRole = SignerRole.Staff, SignatureType = SignatureType.Initials, Rectangle = rectange });
                                    }
                                    page_staff_initial_index++;
                                    staff_initial_index++;
                                }
                                else if (text.Text.Contains(PROVIDER_SIGN))
                                {
                                    string matchingClosing = string.Format("<%ProviderSignatureCapture{0}%>", page_provider_signature_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_provider_signature_index, GlobalIndex = provider_signature_index, SignerRole = SignerRole.Provider, SignatureType = SignatureType.Signature, Rectangle = rectange });
                                    }
                                    page_provider_signature_index++;
                                    provider_signature_index++;
                                }
                                else if (text.Text.Contains(PROVIDER_INITIAL))
                                {
                                    string matchingClosing = string.Format("<%ProviderInitialsCapture{0}%>", page_provider_initial_index);
                                    if (!already_marked_results.Where(x => string.Compare(x.Text, matchingClosing) == 0).Any())
                                    {
                                        // this one hasn't been represented with a closed token, so it's still needing a signature
                                        result.Add(new RequiredSignature() { Page = page_number, Index = page_provider_initial_index, GlobalIndex = provider_initial_index, SignerRole = SignerRole.Provider, SignatureType = SignatureType.Initials, Rectangle = rectange });
                                    }
                                    page_provider_initial_index++;
                                    provider_initial_index++;
                                }
                            }
                        }
                    }
                    page_number++;
                    // The offset grows only after this page's rectangles are built, so page 1 uses
                    // an offset of zero.
                    page_offset += pdf_page.Height;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Places each signature image over its index token, writes an invisible closed token
        /// there, and adds a timestamp. Like InsertIndexedClientTokens, it loads the document
        /// outside the try and falls back to a copy of the input if drawing or saving throws.
        /// </summary>
        public MemoryStream GetSignedPDF(Stream pdf_data, List<Signature> signatures, DateTime date, string date_format)
        {
            MemoryStream ms = new MemoryStream();

            PdfFixedDocument document = new PdfFixedDocument(pdf_data);
            try
            {
                uint page_number = 1;
                foreach (PdfPage pdf_page in document.Pages)
                {
                    PdfContentExtractor pdf_extractor = new PdfContentExtractor(pdf_page);
                    PdfTextSearchResultCollection result1 = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture%>", PdfTextSearchOptions.UseRegularExpression);
                    PdfTextSearchResultCollection already_marked_results = pdf_extractor.SearchText("!%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture\\d+%!", PdfTextSearchOptions.UseRegularExpression);
                    if (result1.Any())
                    {
                        // Signatures are matched to pages by their 1-based Page. Signatures for
                        // pages with no open placeholders are skipped without notice.
                        List<Signature> page_signatures = signatures.Where(x => x.Page == page_number).ToList();
                        if (page_signatures.Any())
                        {
                            foreach (Signature sig in page_signatures)
                            {
                                // The lookup uses GlobalIndex, the document-wide number drawn by
                                // InsertIndexedClientTokens. A signature whose index token isn't
                                // on this page draws nothing.
                                string token = GenerateClientIndexToken(sig);

                                var openToken = already_marked_results.FirstOrDefault(x => string.Compare(x.Text, token) == 0);
                                if (openToken != null)
                                {
                                    // "openn" the closed token
                                    PdfJpegImage image = new PdfJpegImage(new MemoryStream(sig.SignatureData));

                                    // Only the first fragment positions the closed token, the
                                    // image and the timestamp, while every fragment is covered
                                    // below.
                                    var textFrags = openToken.TextFragments[0];

                                    // re-size to 50px
                                    // to keep aspect ratio, determine ratio
                                    double ratio = 50d / image.Height;
                                    
                                    // save this, this is the token we will render
                                    string closed_token = GenerateClosedToken(sig);

                                    // we need to draw the the closed token on top of the open token in case removal of previous image fails because of incorrectly calculated bounds
                                    DrawInvisibleToken(pdf_page, textFrags, closed_token);

                                    // remove the previously added token (invisible)
                                    foreach (var frag in openToken.TextFragments)
                                    {
                                        DrawOverFragment(pdf_page, frag);
                                    }

                                    // draw image
                                    double scaled_width = image.Width * ratio;
                                    // The image is scaled to 50 units high, keeping its aspect
                                    // ratio. A 400×100 JPEG gives a ratio of 0.5 and is drawn 200
                                    // wide. It is placed at corner 0's X, with Y moved by 40 from
                                    // corner 0's Y.
                                    pdf_page.Graphics.DrawImage(image, textFrags.FragmentCorners[0].X, textFrags.FragmentCorners[0].Y - 40d, scaled_width, 50);

                                    // The timestamp takes its position from the same first
                                    // fragment, so it lines up with the image.
                                    DrawTimestamp(pdf_page, textFrags, sig.SignatureType, date, date_format);
                                }
                            }
                        }
                    }
                    page_number++; //increment page number
                    // Each page is closed after its drawing; the order of page_number++ and this
                    // call doesn't matter, because neither reads the other.
                    pdf_page.Graphics.CompressAndClose(); // need to close after drawing to have it take effect
                }
                document.Save(ms);
            }
            catch (Exception)
            {
                ms.SetLength(0);
                if (pdf_data.CanSeek)
                {
                    pdf_data.Position = 0;
                }
                pdf_data.CopyTo(ms);
            }
            return ms;
        }

        /// <summary>
        /// Takes a pdf, a list of signatures, and a list of highlight areas for missing signatures and generates the final signed pdf
        /// </summary>
        /// <param name="pdf_data">The stream of the generated form pdf</param>
        /// <param name="signatures">The list of signatures</param>
        /// <param name="date">The date and time the signature occurred</param>
        /// <param name="date_format">The date format used for the timestamp</param>
        /// <param name="highlight_areas">A list of missing signatures for which to highlight</param>
        /// <returns>The signed pdf</returns>
        public MemoryStream SignAndHighlightPDF(Stream pdf_data, List<Signature> signatures, DateTime date, string date_format, List<RequiredSignature> highlight_areas)
        {
            // Same drawing as GetSignedPDF, except that no closed token is written, and missing
            // signatures can also be highlighted.
            MemoryStream ms = new MemoryStream();

            PdfFixedDocument document = new PdfFixedDocument(pdf_data);

            // One yellow brush and a 0.7 fill alpha are shared by every highlight. The alpha is
            // applied only between SaveGraphicsState and RestoreGraphicsState below.
            PdfBrush pdfBrush = new PdfBrush { Color = PdfRgbColor.Yellow };
            PdfExtendedGraphicState pdfExtendedGS = new PdfExtendedGraphicState { FillAlpha = 0.7 };

            try
            {
                uint page_number = 1;
                foreach (PdfPage pdf_page in document.Pages)
                {
                    PdfContentExtractor pdf_extractor = new PdfContentExtractor(pdf_page);
                    PdfTextSearchResultCollection result1 = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture%>", PdfTextSearchOptions.UseRegularExpression);
                    PdfTextSearchResultCollection already_marked_results = pdf_extractor.SearchText("!%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture\\d+%!", PdfTextSearchOptions.UseRegularExpression);
                    if (result1.Any())
                    {
                        List<Signature> page_signatures = signatures.Where(x => x.Page == page_number).ToList();
                        if (page_signatures.Any())
                        {
                            foreach (Signature sig in page_signatures)
                            {
                                // this needs to be the client index token
                                string token = GenerateClientIndexToken(sig);

                                // No closed token is written here, so GetRequiredSignatures on the
                                // output still lists these placeholders as required.
                                var openToken = already_marked_results.FirstOrDefault(x => string.Compare(x.Text, token) == 0);
                                if (openToken != null)
                                {
                                    // "openn" the closed token
                                    PdfJpegImage image = new PdfJpegImage(new MemoryStream(sig.SignatureData));

                                    // re-size to 50px
                                    // to keep aspect ratio, determine ratio
                                    double ratio = 50d / image.Height;

                                    // remove the previously added token (invisible)
                                    foreach (var frag in openToken.TextFragments)
                                    {
                                        DrawOverFragment(pdf_page, frag);
                                    }

                                    double scaled_width = image.Width * ratio;
                                    var textFrags = openToken.TextFragments[0];
                                    // Uses the same 50-high scaling and placement as GetSignedPDF:
                                    // corner 0's X, with Y moved by 40.
                                    pdf_page.Graphics.DrawImage(image, textFrags.FragmentCorners[0].X, textFrags.FragmentCorners[0].Y - 40d, scaled_width, 50);

                                    DrawTimestamp(pdf_page, textFrags, sig.SignatureType, date, date_format);
                                }
                            }
                        }

                        // highlight areas for missing signatures
                        if (highlight_areas != null && highlight_areas.Count > 0)
                        {
                            // Highlights are drawn only on pages that still have open
                            // placeholders. The graphics state is saved so that the 0.7 alpha
                            // doesn't carry over to later drawing on the page.
                            pdf_page.Graphics.SaveGraphicsState();
                            pdf_page.Graphics.SetExtendedGraphicState(pdfExtendedGS);//Apply the extended graphics state to the rectangle.

                            // The areas aren't filtered by page; each one is looked up among this
                            // page's index tokens. Since GlobalIndex numbers are unique per kind
                            // within a document, each area is found only on its own page.
                            foreach (var area in highlight_areas)
                            {
                                // The area's GlobalIndex gives the same index token the signing
                                // loop uses, so a highlight lands where the signature would go.
                                string tag = GenerateClientIndexToken(area);
                                var textSignatureRectangle = already_marked_results.Where(x => string.Compare(x.Text, tag) == 0).FirstOrDefault();
                                if (textSignatureRectangle != null)
                                {
                                    var rec_start = textSignatureRectangle.TextFragments[0].FragmentCorners[0]; // top left

                                    // create rect
                                    double width = 200;
                                    // shorten the highlight sections to the width (i.e. Initials instead of Signature)
                                    if (area.SignatureType == SignatureType.Signature)
                                    {
                                        // Signature highlights are 136 wide and initials
                                        // highlights 53. The initial 200 is always replaced by one
                                        // of the two branches.
                                        width = 136;
                                    }
                                    else
                                    {
                                        width = 53;
                                    }
                                    // The rectangle starts at Y+10 and has a height of -60, so it
                                    // spans Y+10 to Y-50. That covers the 50-high image band,
                                    // which runs from Y-40 to Y+10, with 10 units to spare.
                                    pdf_page.Graphics.DrawRectangle(pdfBrush, rec_start.X, rec_start.Y + 10, width, -60);
                                }
                            }
                            pdf_page.Graphics.RestoreGraphicsState();     //restore changes.
                        }
                    }

                    page_number++; //increment page number
                    pdf_page.Graphics.CompressAndClose(); // need to close after drawing to have it take effect
                }
                document.Save(ms);
            }
            catch (Exception)
            {
                ms.SetLength(0);
                if (pdf_data.CanSeek)
                {
                    pdf_data.Position = 0;
                }
                pdf_data.CopyTo(ms);
            }
            return ms;
        }
        /// <summary>
        /// Checks only for open placeholders. Because indexing hides them without removing them,
        /// this still returns true after indexing. Read errors give false.
        /// </summary>
        // The interface's names for the calls above: indexing also covers the placeholders, a
        // highlight is a signing with no signatures, and closing the signatures is signing them.
        public MemoryStream IndexSignatureTokens(Stream pdf_data) => InsertIndexedClientTokens(pdf_data);
        public MemoryStream CoverSignatureTokens(Stream pdf_data) => InsertIndexedClientTokens(pdf_data);
        /// <summary>
        /// Passes no signatures, so only highlights are drawn. The date and the empty format are
        /// never used, because the signing loop finds no signatures for any page.
        /// </summary>
        public MemoryStream HighlightPDFAreas(Stream pdf_data, List<RequiredSignature> areas) => SignAndHighlightPDF(pdf_data, new List<Signature>(), DateTime.Now, string.Empty, areas);
        /// <summary>
        /// Uses the current time and the current culture's short date pattern, so the timestamp
        /// text depends on the device's settings.
        /// </summary>
        public MemoryStream ClosePDFSignatures(Stream pdf_data, List<Signature> signatures) => GetSignedPDF(pdf_data, signatures, DateTime.Now, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

        /// <summary>
        /// Searches the pages in order and stops at the first one that still contains an open
        /// placeholder.
        /// </summary>
        public bool HasTokens(Stream pdf_data)
        {
            bool retVal = false;
            try
            {
                PdfFixedDocument document = new PdfFixedDocument(pdf_data);
                foreach (PdfPage pdf_page in document.Pages)
                {
                    PdfContentExtractor pdf_extractor = new PdfContentExtractor(pdf_page);

                    PdfTextSearchResultCollection result1 = pdf_extractor.SearchText("<%(Patient|ResponsibleParty|Staff|Provider)(Signature|Initials)Capture%>", PdfTextSearchOptions.UseRegularExpression);
                    if (result1.Any())
                    {
                        retVal = true;
                        // tokens found - break
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return retVal;
        }

        #region Private Methods

        /// <summary>
        /// Takes corner 3 of the first fragment as the origin and gives every rectangle a fixed
        /// size of 200 by -50, whatever the placeholder's real extent. Y gets the stacked page
        /// offset from GetRequiredSignatures.
        /// </summary>
        private PDFRectangle GetRectangle(PdfTextSearchResult text, double page_offset)
        {
            PDFRectangle result = new PDFRectangle();
            // find a PdfTextFragment..we just want to grab one corner
            var frags = text.TextFragments[0];
            result.X = frags.FragmentCorners[3].X;
            result.Y = frags.FragmentCorners[3].Y + page_offset;
            result.Width = 200;
            result.Height = -50;
            return result;
        }

        /// <summary>
        /// FillAlpha 0 makes the text fully transparent: it can't be seen on the page, but it is
        /// still page text, which is how later SearchText calls find it. It is drawn in 10-point
        /// Helvetica at corner 0's X and corner 3's Y. Saving and restoring the graphics state
        /// keeps the zero alpha from hiding anything drawn afterwards.
        /// </summary>
        private void DrawInvisibleToken(PdfPage page, PdfTextFragment frags, string token)
        {
            PdfBrush pdfBrush = new PdfBrush { Color = PdfRgbColor.Black };
            PdfExtendedGraphicState pdfExtendedGS = new PdfExtendedGraphicState { FillAlpha = 0D };
            PdfStandardFont pdfFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);

            //NOTE: these have to be saved/restored so the rest of the document does not get impacted
            page.Graphics.SaveGraphicsState();//Save changes.
            page.Graphics.SetExtendedGraphicState(pdfExtendedGS);//Apply the extended graphics state to the text.
            page.Graphics.DrawString(token, pdfFont, pdfBrush, frags.FragmentCorners[0].X, frags.FragmentCorners[3].Y);
            page.Graphics.RestoreGraphicsState();     //restore changes.
        }

        /// <summary>
        /// Paints an opaque white rectangle starting at corner 3, with Y reduced by 5. Its width is
        /// the X distance from corner 0 to corner 1, and its height is the Y distance from corner 2
        /// to corner 1 plus 10, which pads the fragment by 5 on each side vertically.
        /// </summary>
        private void DrawOverFragment(PdfPage page, PdfTextFragment frags)
        {
            PdfBrush pdfBrush = new PdfBrush { Color = PdfRgbColor.White };
            page.Graphics.DrawRectangle(pdfBrush, frags.FragmentCorners[3].X, frags.FragmentCorners[3].Y - 5, frags.FragmentCorners[1].X - frags.FragmentCorners[0].X, frags.FragmentCorners[1].Y - frags.FragmentCorners[2].Y + 10);
        }

        /// <summary>
        /// Writes date_format followed by a 12-hour time with an AM/PM designator; an empty
        /// date_format makes the text start with a space. Signatures put the timestamp 70 units
        /// right of corner 0, and initials put it at corner 0's X. Both are drawn at Y+8 in gray
        /// 7-point Helvetica.
        /// </summary>
        private void DrawTimestamp(PdfPage page, PdfTextFragment frags, SignatureType sig_type, DateTime date, string date_format)
        {
            PdfBrush pdfBrush = new PdfBrush { Color = PdfRgbColor.Gray };
            PdfStandardFont pdfFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, 7);
            if (sig_type == SignatureType.Signature)
            {
                page.Graphics.DrawString(date.ToString(date_format + " h:mm tt"), pdfFont, pdfBrush, frags.FragmentCorners[0].X + 70, frags.FragmentCorners[0].Y + 8);
            }
            else
            {
                page.Graphics.DrawString(date.ToString(date_format + " h:mm tt"), pdfFont, pdfBrush, frags.FragmentCorners[0].X, frags.FragmentCorners[0].Y + 8);
            }
        }

        /// <summary>
        /// Builds &lt;%RoleTypeCaptureN%&gt; with N taken from Index, the per-page number; for
        /// example, Staff initials with Index 2 give &lt;%StaffInitialsCapture2%&gt;. A role
        /// outside the four leaves the role part out, and no search pattern in this class matches
        /// that. Any type other than Initials is treated as Signature.
        /// </summary>
        private string GenerateClosedToken(BaseSignature sig)
        {
            string retVal = "<%";
            if (sig.SignerRole == SignerRole.Patient)
            {
                retVal = retVal + "Patient";
            }
            else if (sig.SignerRole == SignerRole.ResponsibleParty)
            {
                retVal = retVal + "ResponsibleParty";
            }
            else if (sig.SignerRole == SignerRole.Staff)
            {
                retVal = retVal + "Staff";
            }
            else if (sig.SignerRole == SignerRole.Provider)
            {
                retVal = retVal + "Provider";
            }

            if (sig.SignatureType == SignatureType.Initials)
            {
                retVal = retVal + "InitialsCapture";
            }
            else
            {
                retVal = retVal + "SignatureCapture";
            }

            retVal = retVal + sig.Index.ToString() + "%>";

            return retVal;
        }

        /// <summary>
        /// Builds the same shape with !% and %! as delimiters and the document-wide GlobalIndex as
        /// the number. A patient signature with GlobalIndex 3 gives !%PatientSignatureCapture3%!,
        /// exactly the text InsertIndexedClientTokens drew for the fourth patient signature in the
        /// document.
        /// </summary>
        private string GenerateClientIndexToken(BaseSignature sig)
        {
            string retVal = "!%";
            if (sig.SignerRole == SignerRole.Patient)
            {
                retVal = retVal + "Patient";
            }
            else if (sig.SignerRole == SignerRole.ResponsibleParty)
            {
                retVal = retVal + "ResponsibleParty";
            }
            else if (sig.SignerRole == SignerRole.Staff)
            {
                retVal = retVal + "Staff";
            }
            else if (sig.SignerRole == SignerRole.Provider)
            {
                retVal = retVal + "Provider";
            }

            if (sig.SignatureType == SignatureType.Initials)
            {
                retVal = retVal + "InitialsCapture";
            }
            else
            {
                retVal = retVal + "SignatureCapture";
            }

            retVal = retVal + sig.GlobalIndex.ToString() + "%!";

            return retVal;
        }

        #endregion
    }
}
