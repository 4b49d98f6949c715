/*
 * Lays out a receipt, or a plain list of name/value rows, on a GDI+ Graphics surface from top to
 * bottom. The layout passes a running y offset through small drawing helpers. Each helper draws
 * one element at that offset and returns the height it used, which the caller adds to y. Print
 * draws on the print graphics under a lock shared by all instances, while Display draws on the
 * display graphics without one. Width, OffsetRight, fonts, Logo, IsTaxInvoice and StringResources
 * are read during drawing. The receipt layout writes its final extent to Height, which raises
 * SizeChangeEvent when it changes.
 */
using PrintService;
using PrintService.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Drawing.Text;
using System.Printing;

namespace PrintService.Print
{
    public class ReceiptGraphics : IDisposable
    {
        #region Fields

        /// <summary>
        /// Static, so one lock is shared by every instance: logo and shop-name drawing in
        /// PrintHeader never runs for two instances at once.
        /// </summary>
        private static object headerLocker = new object();
        /// <summary>
        /// Static lock held for a whole Print call, so only one instance draws to its print
        /// graphics at a time; Display does not take it.
        /// </summary>
        private static object printLocker = new object();

        /// <summary>
        /// Names that the name/value layout treats as layout directives rather than as labels.
        /// Matching is an exact, case-sensitive string switch, and any name the switch does not
        /// handle is printed as a label with its value.
        /// </summary>
        private const string PRINT_TITLE = "PrintTitle";
        private const string PRINT_COMMENT = "PrintComment";
        private const string LINE_FEED = "LineFeed";
        private const string PRINT_LINE = "PrintLine";
        private const string PRINT_DOUBLE_LINE = "PrintDoubleLine";
        private const string PRINT_DOTTED_LINE = "PrintDottedLine";
        private const string PRINT_TEXT_LINE = "PrintTextLine";
        private const string PRINT_FULL_LINE = "PrintFullLine";

        private PrintData _data; // Data to print or display.
        private Graphics _pg; // Print capable graphics. 
        private Graphics _dg; // Display model - printing not supported. Layout is just approximate
        /// <summary>
        /// Value last given to Width; it stays 0 when only the constructor width is used, so Width
        /// then reads 0 even though drawing uses _width.
        /// </summary>
        private int _originalWidth;
        /// <summary>
        /// Width actually used by every drawing helper: 189 by default, the width passed to the
        /// second constructor, or Width minus OffsetRight once Width is set. The receipt layout
        /// draws nothing while this is 100 or less.
        /// </summary>
        private int _width;
        private int _height;

        #endregion

        /// <summary>
        /// Gives a drawable default width of 189, above the minimum of 100 that the receipt layout
        /// checks, and creates the four default fonts.
        /// </summary>
        public ReceiptGraphics()
        {
            _width = 189;
            this.SetDefaultFonts();
        }

        /// <summary>
        /// Replaces all four fonts with new Arial instances. The receipt layout derives its
        /// smaller, bold, italic and enlarged fonts from GeneralFont and TitleFont, so changing
        /// those two reshapes most of the output.
        /// </summary>
        public void SetDefaultFonts()
        {
            ShopNameFont = new Font("Arial", 11f, FontStyle.Bold);
            GeneralFont = new Font("Arial", 8f);
            TitleFont = new Font("Arial", 11f, FontStyle.Bold);
            FooterFont = new Font("Arial", 10f, FontStyle.Bold);
        }

        /// <summary>
        /// Chains to the default constructor for the fonts, then sets the print surface, wraps the
        /// receipt in PrintData and overrides the default width. Width is not set, so OffsetRight
        /// has no effect on this width. An empty footer on the wrapped receipt is replaced by a
        /// fixed text, so the full layout ends with a closing line.
        /// </summary>
        public ReceiptGraphics(Graphics g, Receipt data, int width)
            : this()
        {
            _pg = g;
            _data = new PrintData(data);
            _width = width;
            if (string.IsNullOrEmpty(_data.Receipt.Footer))
                _data.Receipt.Footer = "Thank you";
        }

        /// <summary>
        /// False when no data is attached, including after Dispose; otherwise PrintData decides.
        /// Draw checks this before IsNameValuesPrintable, so a receipt wins when both are true.
        /// </summary>
        public bool IsReceiptPrintable
        {
            get
            {
                if (Data == null)
                {
                    return false;
                }
                return Data.IsReceiptPrintable;
            }
        }

        /// <summary>
        /// Same null guard; Draw consults this only when the receipt is not printable.
        /// </summary>
        public bool IsNameValuesPrintable
        {
            get
            {
                if (Data == null)
                {
                    return false;
                }
                return Data.IsNameValuesPrintable;
            }
        }

        #region Properties

        /// <summary>
        /// Print draws on this surface; the receipt layout skips drawing while the surface it is
        /// given is null.
        /// </summary>
        public Graphics PrintGraphics { set { _pg = value; } }
        public Graphics DisplayGraphics { set { _dg = value; } }

        /// <summary>
        /// Optional. When set, PrintHeader draws it centred at half the drawing width, scaled to
        /// keep its aspect ratio.
        /// </summary>
        public Image Logo
        {
            get;
            set;
        }
        /// <summary>
        /// When true, the full-layout title becomes the tax invoice text, a slash, and then the
        /// receipt text.
        /// </summary>
        public bool IsTaxInvoice
        {
            get;
            set;
        }

        /// <summary>
        /// Source of every label the receipt layout prints. It must be set before a receipt is
        /// drawn, because the layout reads its members without a null check.
        /// </summary>
        public StringResources StringResources
        {
            get;
            set;
        }

        public PrintData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Raised by the Width and Height setters only when the new value differs from the old one.
        /// </summary>
        public event EventHandler SizeChangeEvent;
        /// <summary>
        /// Setting Width recomputes the drawing width from OffsetRight as it stands at that moment,
        /// so OffsetRight must be set first. Changing OffsetRight later leaves _width unchanged
        /// until Width is set again. For example, OffsetRight 11 and Width 200 give a drawing width
        /// of 189.
        /// </summary>
        public int Width
        {
            get { return _originalWidth; }
            set {
                // The event fires only on a real change, but _width is recomputed every time.
                // Re-setting the same Width after changing OffsetRight therefore updates the
                // layout without raising the event.
                bool sizeChanged = !(_originalWidth == value);
                _originalWidth = value;
                _width = _originalWidth - OffsetRight;
                if (sizeChanged && SizeChangeEvent != null) {
                    SizeChangeEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Margin subtracted from Width on the right; it is read only inside the Width setter.
        /// </summary>
        public int OffsetRight { get; set; }

        /// <summary>
        /// Written by the receipt layout after each draw, set to the bottom of its dotted end line.
        /// PrintWatermark also uses it as the height of the watermark area.
        /// </summary>
        public int Height
        {
            get { return _height; }
            set {
                bool sizeChanged = !(_height == value);
                _height = value;
                if (sizeChanged && SizeChangeEvent != null) {
                    SizeChangeEvent(this, new EventArgs());
                }
            }
        }

        public Font ShopNameFont { get; set; }

        public Font TitleFont { get; set; }

        public Font GeneralFont { get; set; }

        public Font FooterFont { get; set; }

        #endregion

        #region Common print functions

        // Print logo, shop name and the title
        private float PrintHeader(Graphics g)
        {
            try
            {
                // The header always starts at y 0, so it must be drawn first. The returned height
                // is the logo height plus the wrapped shop-name height drawn directly beneath it.
                int h = 0;
                // Print logo
                lock (headerLocker)
                {
                    if (this.Logo != null)
                    {
                        // The logo is drawn at half the drawing width, so its height is the
                        // aspect-scaled full-width height halved, in integer arithmetic. For a 400
                        // by 200 logo and width 189: 200*189/400 = 94, halved to 47. It is drawn
                        // in a 94 by 47 box starting at x 47.
                        h = this.Logo.Height * _width / this.Logo.Width / 2;
                        Rectangle rectangle = new Rectangle(_width / 4, 0, _width / 2, h);
                        g.DrawImage(this.Logo, rectangle);
                    }
                    // Print Header
                    h += (int)PrintWrappableText(g, h, _data.Receipt.ShopName, this.ShopNameFont);
                }
                return h;
            }
            catch (Exception) { throw; }
        }

        // Float y = top pixel to draw
        // Returns height as pixel value
        private float PrintText(Graphics g, StringFormat sf, float y, string line, Font font = null)
        {
            // The text is drawn at the left edge with no layout box, so it is never wrapped. The
            // returned height is always one line of the font, whatever the text length.
            if (font == null)
                font = this.GeneralFont;

            float h = font.GetHeight(g);
            g.DrawString(line, font, Brushes.Black, 0, y, sf);
            return h;
        }

        // Name = Value pairs, wrapping Value
        private float PrintNameValueText(Graphics g, StringFormat sf, float y, string name, string value, Font nameFont = null, Font valueFont = null)
        {
            // Changes the caller's StringFormat in place. The receipt layout reuses one
            // StringFormat, so these flags stay on it for its later PrintText calls.
            sf.FormatFlags = StringFormatFlags.FitBlackBox;
            sf.Trimming = StringTrimming.Word;

            if (nameFont == null)
                nameFont = this.GeneralFont;
            if (valueFont == null)
                valueFont = this.GeneralFont;

            float h1 = nameFont.GetHeight(g);
            float h2 = valueFont.GetHeight(g);
            h1 = (h2 > h1) ? h2 : h1;
            // The label gets a colon and a space and is measured unwrapped. The value is then
            // drawn in a box from the label's right edge to the drawing width, wrapping there. The
            // returned height is the value's estimated height over that remaining width; for
            // example, a label measuring 60 leaves 129 of a width of 189 for the value.
            name = name + ": ";

            SizeF nameSize = g.MeasureString(name, nameFont);

            float width = nameSize.Width;
            float height = GetRowHeight(g, value, valueFont, _width- (int) width);
            g.DrawString(name, nameFont, Brushes.Black, 0, y, sf);
            g.DrawString(value, valueFont, Brushes.Black, new RectangleF(new PointF(width, y), new SizeF(_width - width, height)), sf);
            return height;
        }

        private float PrintAlignedNameValueText(Graphics g, StringFormat sf, float y, string name, string value, Font nameFont = null, Font valueFont = null)
        {
            // Also changes the caller's StringFormat, including its alignment further down, so
            // each caller passes a fresh one.
            sf.FormatFlags = StringFormatFlags.FitBlackBox;
            sf.Trimming = StringTrimming.Word;

            if (nameFont == null)
                nameFont = this.GeneralFont;
            if (valueFont == null)
                valueFont = this.GeneralFont;

            // Splits the width into two equal halves with integer division, so 189 gives 94 each.
            // The name wraps in the left half and the value is right-aligned in the right half.
            // Both share the taller of the two estimated heights, and that height is returned.
            float width = (_width / 2);
            float height = GetRowHeight(g, name, nameFont, (int)width);
            float valueHeight = GetRowHeight(g, value, valueFont, (int)width);

            height = valueHeight > height ? valueHeight : height;
            g.DrawString(name, nameFont, Brushes.Black, new RectangleF(new PointF(0, y), new SizeF(width, height)), sf);

            // Set only after the name is drawn, so the name stays left-aligned.
            sf.Alignment = StringAlignment.Far;
            g.DrawString(value, valueFont, Brushes.Black, new RectangleF(new PointF(width, y), new SizeF(width, height)), sf);
            return height;
        }


        /// <summary>
        /// Draws as a separate row with similar font.
        /// By word-wrapping, if need be.
        /// It takes as many rows as needed.
        /// Hence y is specified in an incremental manner.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="y"></param>
        /// <param name="line"></param>
        /// <param name="font"></param>
        /// <param name="alignment"></param>
        /// <returns>Height utilized by printing the wrapped line</returns>
        private float PrintWrappableText(Graphics g, float y, string line, Font font = null, StringAlignment alignment = StringAlignment.Center)
        {
            try {
                if (font == null)
                    font = this.GeneralFont;

                // The same alignment is applied horizontally and vertically. With the default
                // Center, the text is centred in a box whose height is the estimate; with Near, it
                // sits at the top left.
                StringFormat sf = StringFormat.GenericTypographic;
                sf.Alignment = alignment;
                sf.LineAlignment = alignment;
                sf.FormatFlags = StringFormatFlags.FitBlackBox;
                sf.Trimming = StringTrimming.Word;
                // The box height comes from GetRowHeight over the full width, and that estimate is
                // returned as the height used.
                float height = GetRowHeight(g, line, font, _width);
                g.DrawString(line, font, Brushes.Black, new RectangleF(new PointF(0, y), new SizeF(_width, height)), sf);
                return height;
            }
            catch(Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Estimates the wrapped height by assuming the text breaks into as many lines as its
        /// unwrapped width divided by the available width, rounded up. For example, text measuring
        /// 250 by 14 in a width of 189 gives 1.32, which rounds up to 2 lines, so 28 is returned.
        /// Text that fits returns its single measured height. Only the total width is used, not
        /// where words break.
        /// </summary>
        private float GetRowHeight(Graphics g, string text, Font font, int width) {
            SizeF size = g.MeasureString(text, font);

            // Add height for overflow
            double recordsInRow = Math.Ceiling(size.Width / width);
            if (recordsInRow > 1) {
                size.Height = (float)recordsInRow * size.Height;
            }

            return size.Height;
        }


        /// <summary>
        /// Lays out cells left to right, with widths proportional to the given weights, and returns
        /// the estimated height of the tallest cell.
        /// </summary>
        private float PrintRow(Graphics g, float y, string[] items, int[] widths = null, Font[] fonts = null, bool alignRight = false)
        {
            try {
                // Weight or font arrays shorter than the item count are padded to that count.
                // Padded or zero weights become 1, and missing fonts become GeneralFont. The
                // discount row passes three items with weights {2, 9}, which become {2, 9, 1}.
                int itemsCount = items.Length;
                if (fonts == null)
                    fonts = new Font[itemsCount];
                else if (fonts.Length < itemsCount)
                    Array.Resize<Font>(ref fonts, itemsCount);
                    
                if (widths == null)
                    widths = new int[itemsCount];
                else if (widths.Length < itemsCount)
                    Array.Resize(ref widths, itemsCount);

                int sumWidth = 0;
                for (int i = 0; i < itemsCount; i++) {
                    if (fonts[i] == null)
                        fonts[i] = this.GeneralFont;
                    if (widths[i] == 0)
                        widths[i] = 1;
                    sumWidth += widths[i];
                }

                StringFormat sf = new StringFormat();
                float height = 0;
                Rectangle rect = new Rectangle(0, (int)y, 0, (int)height);
                for (int i = 0; i < itemsCount; i++) {
                    // Each cell gets _width*weight/sum in integers, so the cells may fall a pixel
                    // or two short of the full width. Weights {1, 6, 3} at width 189 give cells of
                    // 18, 113 and 56, starting at x 0, 18 and 131.
                    rect.Width = (_width * widths[i] / sumWidth);

                    // Adjust row height
                    float cellHeight = GetRowHeight(g, items[i], fonts[i], rect.Width);
                    height = (cellHeight > height ? cellHeight : height);

                    // Only the last cell is right-aligned, and only when alignRight is set. The
                    // StringFormat is shared by all cells, so the alignment is switched just
                    // before that last draw.
                    if (i == itemsCount - 1 & alignRight)
                        sf.Alignment = StringAlignment.Far;
                    g.DrawString(items[i], fonts[i], Brushes.Black, rect, sf);
                    rect.X = rect.X + rect.Width;
                }
          
                return height;
            }
            catch(Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Quantity, name and price use the same 1:6:3 weights as the items header row, so the
        /// columns line up. The price is right-aligned with two decimals in the current culture.
        /// </summary>
        private float PrintDataRow(Graphics g, float y, ReceiptItem item,
            Font quantityFont = null, Font nameFont = null, Font priceFont = null,
            int quantityWidth =1, int nameWidth = 6, int priceWidth = 3)
        {
            try {
                return PrintRow(g, y, new string[] { item.Quantity.ToString(), item.Name, item.ExtendedPrice.ToString("0.00") },
                    new int []{ quantityWidth, nameWidth, priceWidth}, new Font[] { quantityFont, nameFont, priceFont }, true);
            }
            catch(Exception e) {
                throw e;
            }
        }


        /// <summary>
        /// Draws the label in the left 70% and the value right-aligned in the right 30%, with digit
        /// grouping and two decimals in the current culture; at width 189 the columns are 132 and
        /// 56. The height returned is one line of the font, so the label is expected to fit on one
        /// line.
        /// </summary>
        private float PrintSummaryRow(Graphics g, float y, string item, decimal value, Font font = null)
        {
            try {
                Font rowFont = (font == null) ? this.GeneralFont : font;
                StringFormat sf = new StringFormat();
                float height = rowFont.GetHeight(g);

                int[] colWidths = { 
                                _width*7/10, 
                                _width*3/10 };
                Rectangle textOn = new Rectangle(0, (int)y, colWidths[0], (int)height);
                g.DrawString(item, rowFont, Brushes.Black, textOn, sf);
                sf.Alignment = StringAlignment.Far;
                textOn.X = textOn.X + textOn.Width;
                textOn.Width = colWidths[1];
                g.DrawString(value.ToString("#,##0.00"), rowFont, Brushes.Black, textOn, sf);
                return height;
            }
            catch(Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Reserves an 8-pixel band and draws a 2-pixel line across the drawing width at its
        /// middle; a band starting at y 100 gets its line at 104.
        /// </summary>
        private float PrintLine(Graphics g, float y)
        {
            const int HEIGHT = 8;
            int linePosition = ((int)y + HEIGHT / 2);
            using (Pen pen = new Pen(Brushes.Black, 2))
                g.DrawLine(pen, new System.Drawing.Point(0, linePosition), new Point(_width, linePosition));
            return HEIGHT;
        }


        /// <summary>
        /// Draws two 1-pixel lines at y+4 and y+6 inside a 10-pixel band.
        /// </summary>
        private float PrintDoubleLine(Graphics g, float y)
        {
            using (Pen pen = new Pen(Brushes.Black, 1))
            {
                g.DrawLine(pen, new System.Drawing.Point(0, (int)y + 4), new Point(_width, (int)y + 4));
                g.DrawLine(pen, new System.Drawing.Point(0, (int)y + 6), new Point(_width, (int)y + 6));
            }
            return 10;
        }

        /// <summary>
        /// Unlike PrintLine, the dotted line is drawn at y itself, not in the middle of its 8-pixel
        /// band.
        /// </summary>
        private float PrintDottedLine(Graphics g, float y)
        {
            Pen pen = new Pen(Brushes.Black, 2);
            pen.DashStyle = DashStyle.Dot;
            g.DrawLine(pen, new System.Drawing.Point(0, (int)y), new Point(_width, (int)y));
            pen.Dispose();
            return 8;
        }

        /// <summary>
        /// A height of 0 means the current Height. The receipt layout sets Height just before
        /// calling here, so the watermark is centred over the drawn receipt.
        /// </summary>
        private void PrintWatermark(Graphics g, string text, float height = 0f)
        {
            if (height == 0)
                height = this.Height;

            // Draw diagonally
            Brush brush = new SolidBrush(Color.FromArgb(64, Color.Black));
            Font font = new Font(GeneralFont.FontFamily, 48, FontStyle.Bold);
            SizeF size = g.MeasureString(text, font);
            // The origin is moved to the centre of the area and rotated 45 degrees
            // counter-clockwise. The layout box is centred on that origin with width and height
            // swapped, and 48-point bold text is centred in it. For width 189 and height 418, the
            // box starts at (-209, -94) and measures 418 by 189.
            RectangleF rectangle = new RectangleF(-height / 2, -_width / 2, height, _width);
            g.TranslateTransform(_width / 2, height / 2);
            g.RotateTransform(-45f);
            StringFormat sf = new StringFormat() {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.None
            };
            g.DrawString(text, font, brush, rectangle, sf);
            // Clears every transform on the surface, not only the ones set here, so any transform
            // the caller set earlier is gone after this call.
            g.ResetTransform();
            brush.Dispose();
            font.Dispose();
        }

        #endregion

        #region public

        /// <summary>
        /// Draws on the print surface while holding the static print lock.
        /// </summary>
        public void Print()
        {
            lock (printLocker)
            {
                Draw(_pg);
            }
        }
        /// <summary>
        /// No lock is taken here, unlike Print.
        /// </summary>
        public void Display()
        {
            this.Draw(_dg);
        }

        #endregion

        #region private
        /// <summary>
        /// A printable receipt takes priority. Otherwise the name/value list is drawn from y 0, its
        /// returned height is discarded, and Height is left as it was.
        /// </summary>
        private void Draw(Graphics g)
        {
            if (IsReceiptPrintable)
            {
                Draw(g, Data.Receipt, Data.IsShort);
                return;
            }
            else if (IsNameValuesPrintable)
            {
                Draw(g, Data.NameValues, 0);
            }
        }
        private void Draw(Graphics g, Receipt receipt, bool isShort)
        {
            try {
                // Nothing is drawn, and Height is not updated, unless there is a receipt, a
                // surface and a drawing width above 100.
                if (receipt != null && g != null && _width > 100) {
                    StringFormat sf = new StringFormat();
                    float y = 0;

                    // Short copy?
                    isShort |= receipt.IsCopy;
                    // A copy is always drawn in the short layout. That layout leaves out the
                    // header, receipt id, cashier, customer count, prices, totals and footer,
                    // shows the order taker instead, and enlarges the item text.
                    if (isShort) {
                        y += 0;
                    } else {
                        // Shop logo and name
                        y += PrintHeader(g);
                        // Address, telephone and tax id are each drawn only when present, centred
                        // in an 8-point font from GeneralFont's family.
                        if (!string.IsNullOrEmpty(receipt.Address))
                            y += PrintWrappableText(g, y, receipt.Address, new Font(this.GeneralFont.FontFamily, 8));
                        if (!string.IsNullOrEmpty(receipt.Telephone))
                            y += PrintWrappableText(g, y, StringResources.Telephone + ": " + receipt.Telephone, 
                                new Font(this.GeneralFont.FontFamily, 8)
                                );
                        if (!string.IsNullOrEmpty(receipt.TaxId))
                            y += PrintWrappableText(g, y, StringResources.TaxId + ": " + receipt.TaxId,
                                new Font(this.GeneralFont.FontFamily, 8)
                                );

                        // Titles
                        y += 15f;
                        // The title follows 15 pixels of space. A preview shows the preview text
                        // in GeneralFont instead of the receipt title.
                        if (receipt.IsPreview == true) {
                            y += PrintWrappableText(g, y, StringResources.PrintPreview);
                        } else {
                            y += PrintWrappableText(g, y,
                                (IsTaxInvoice ? StringResources.TaxInvoice + "/" : "") + StringResources.Receipt,
                                this.TitleFont
                                );
                        }
                    }
                    // Date, Id, Cashier, Customers
                    y += PrintNameValueText(g, sf, y, StringResources.DateTime,
                    receipt.Date.ToString("dd/MMM HH:mm:ss", new CultureInfo("en-GB")));

                    // The date above is formatted as day, abbreviated month and 24-hour time using
                    // British culture, so it reads the same whatever the current culture is.
                    if (isShort) {
                        // Short copy
                        if (!string.IsNullOrEmpty(receipt.OrderTaker)) {
                            y += PrintText(g, sf, y, StringResources.OrderTaker + ": " + receipt.OrderTaker);
                        }
                    } else {
                        // The receipt id value is drawn bold while its label stays in GeneralFont.
                        if (!string.IsNullOrEmpty(receipt.ReceiptId)) {
                            // Make receipt id bold
                            Font boldFont = new Font(this.GeneralFont, FontStyle.Bold);
                            y += PrintNameValueText(g, sf, y, StringResources.ReceiptId, receipt.ReceiptId, null, boldFont);
                        }

                        if (!string.IsNullOrEmpty(receipt.Cashier))
                            y += PrintText(g, sf, y, StringResources.Cashier + ": " + receipt.Cashier);

                        // Optional customers count.
                        try {
                            // A count that is not a valid integer makes Convert.ToInt32 throw, and
                            // the empty catch then leaves the line out. A count of 0 or less is
                            // also omitted.
                            if (!string.IsNullOrEmpty(receipt.CustomerCount)
                                && Convert.ToInt32(receipt.CustomerCount) > 0) {
                                y += PrintText(g, sf, y, StringResources.CustomerCount + ": " + receipt.CustomerCount);
                            }
                        } catch (Exception) {
                        }
                    }

                    // Draw custom headers
                    if (receipt.CustomHeaders != null) {
                        // Custom headers go through the name/value layout at the current y, which
                        // returns the height it used.
                        y += Draw(g, receipt.CustomHeaders, y);
                    }

                    if (isShort)
                        y += 5;

                    // Table details
                    if (receipt.Table != null) {
                        // Make the table info slightly bigger
                        Font tableFont = new Font(this.TitleFont.FontFamily, this.TitleFont.Size + 2f);
                        // Table info uses TitleFont's family two points larger, with 5 pixels of
                        // space added to its height.
                        y += 5 + PrintWrappableText(g, y, StringResources.Table + " " + receipt.Table, tableFont);
                    }

                    if (receipt.Comments != null)
                        y += PrintWrappableText(g, y, receipt.Comments, this.GeneralFont, StringAlignment.Near);

                    // Items header
                    int i = 0;
                    // The header cells use the same 1:6:3 weights as PrintDataRow. The quantity
                    // heading is blank, and on short copies the price heading is blank too.
                    y += PrintRow(g, y, new string[] { "", StringResources.Items, (isShort ? "" : StringResources.Price) },
                        new int[] { 1, 6, 3}, null, true);
                    y += PrintLine(g, y);
                    if (isShort)
                        y += 5;

                    decimal total = 0, discountTotal = 0;
                    Font italicFont = new Font(this.GeneralFont, FontStyle.Italic);
                    for (i = 0; i < receipt.OrderItems.Count; i++) {
                        if (isShort) {
                            float sizeAdd = GeneralFont.Size + 2f;
                            // A cancelled item keeps three cells, with the third showing the
                            // cancelled text, all struck out and none right-aligned. Other
                            // short-copy items use two cells weighted 1:9, so the name gets nine
                            // tenths of the width.
                            if (receipt.OrderItems[i].IsCancelled) {
                                
                                Font strikedFont = new Font(GeneralFont.FontFamily, sizeAdd, FontStyle.Strikeout);
                                y += PrintRow(g, y, new string[] { receipt.OrderItems[i].Quantity.ToString(), receipt.OrderItems[i].Name, StringResources.Cancelled },
                                    new int[] { 1, 6, 3 }, 
                                    new Font[] { strikedFont, strikedFont, strikedFont},
                                    false);
                                strikedFont.Dispose();
                            } else {
                                // Print short (shop) copy with increased font size.
                                Font descriptionFont = new Font(this.GeneralFont.FontFamily, sizeAdd, FontStyle.Regular);
                                y += PrintRow(g, y,
                                    new string[] { receipt.OrderItems[i].Quantity.ToString(), receipt.OrderItems[i].Name},
                                    new int[] { 1, 9 },
                                    new Font[] { descriptionFont, descriptionFont}
                                    );
                                descriptionFont.Dispose();
                            }
                        } else {
                            // Normal full copy
                            y += PrintDataRow(g, y, receipt.OrderItems[i]);
                        }

                        // Optional toppings
                        Font detailFont = new Font(this.GeneralFont.FontFamily, this.GeneralFont.Size, FontStyle.Italic);
                        // Toppings and comments sit in a 2:9 row with an empty first cell, so
                        // their italic text starts at 2/11 of the width. Comments are left out for
                        // cancelled items; toppings are not.
                        if (receipt.OrderItems[i].ToppingList!=null) {
                            y += PrintRow(g, y, new string[] { "", receipt.OrderItems[i].ToppingList }, new int[] { 2, 9 },
                                new Font[] { this.GeneralFont, detailFont }
                                );
                        }

                        // Optional comments
                        if (!receipt.OrderItems[i].IsCancelled && receipt.OrderItems[i].Comments!=null) {
                            y += PrintRow(g, y, new string[] { "", receipt.OrderItems[i].Comments}, new int[] { 2, 9 },
                                new Font[] { this.GeneralFont, detailFont }
                                );
                        }

                        // Discount per item
                        if (receipt.OrderItems[i].Discount>0) {
                            // Three items against two weights means PrintRow pads the weights to
                            // {2, 9, 1}, giving the discount text 9/12 of the width. Each item's
                            // discount is added up here for the item-discount summary line.
                            y += PrintRow(g, y, new string[] { "", StringResources.Discount +" "+ receipt.OrderItems[i].DiscountText,
                                "" },
                                new int[] { 2, 9 },
                                new Font[] { detailFont, detailFont }
                                );
                            discountTotal = discountTotal + receipt.OrderItems[i].Discount;
                        }
                        total = total + receipt.OrderItems[i].ExtendedPrice;
                        detailFont.Dispose();
                    }
                    if (isShort)
                        y += 5;
                    // A closing rule under the items, followed by 5 pixels of space.
                    y += PrintLine(g, y);
                    y += 5f;

                    // Summary
                    if (!isShort) {
                        // The subtotal comes from the receipt as given, not from the item prices
                        // summed above. Item discounts are shown as a single negative total.
                        y += PrintSummaryRow(g, y, StringResources.SubTotal, receipt.SubTotal);
                        if (discountTotal > 0)
                            y += PrintSummaryRow(g, y, StringResources.ItemDiscount, -discountTotal);

                        if (receipt.ServiceCharge > 0) {
                            y += PrintSummaryRow(g, y, StringResources.ServiceCharge +" "+ receipt.ServiceChargeText, receipt.ServiceCharge);
                        }
                        // The receipt-level discount is shown as a negative amount, after its
                        // label and DiscountText.
                        if (receipt.Discount > 0) {
                            string discountLabel = receipt.Discount > 0 ? StringResources.AdditionalDiscount : StringResources.Discount;
                            discountLabel = discountLabel +" "+ receipt.DiscountText;
                            y += PrintSummaryRow(g, y, discountLabel, -receipt.Discount);
                        }
                        // VAT is shown as a positive amount whatever its sign, with 3 extra pixels
                        // of space below it.
                        if (receipt.Vat != 0) {
                            y += PrintSummaryRow(g, y, StringResources.VAT +" "+ receipt.VatText, Math.Abs(receipt.Vat)) + 3;
                        }
                        if (receipt.CardCharge > 0) {
                            y += PrintSummaryRow(g, y, StringResources.CreditCardCharge +" "+ receipt.CardChargeText, receipt.CardCharge);
                        }

                        // The grand total uses a bold font two points larger than GeneralFont.
                        Font grandTotalFont = new Font(GeneralFont.FontFamily, GeneralFont.Size+2, FontStyle.Bold);
                        y += PrintSummaryRow(g, y, StringResources.GrandTotal, receipt.GrandTotal, grandTotalFont);
                        // Payment details appear only when an amount was received, separated from
                        // the totals by a rule. A credit card method takes priority, then a
                        // payment type of exactly "Cash"; any other type is shown in brackets. The
                        // change row follows.
                        if (receipt.Received > 0) {
                            y += PrintLine(g, y) + 5;
                            if (receipt.PaymentMethod == PaymentMethod.CreditCard)
                                y += PrintSummaryRow(g, y, StringResources.CreditCard, receipt.Received);
                            else if (receipt.PaymentType == "Cash")
                                y += PrintSummaryRow(g, y, StringResources.Cash, receipt.Received);
                            else
                                y += PrintSummaryRow(g, y, "Received ("+ receipt.PaymentType + ")", receipt.Received);

                            y += PrintSummaryRow(g, y, StringResources.Change, receipt.Change);
                        }

                        // A double rule with 5 pixels of space closes the totals.
                        y += 5 + PrintDoubleLine(g, y);
                    }

                    // Print custom footers
                    if (receipt.CustomFooters != null) {
                        // Custom footers are drawn in both layouts; the footer text only in the
                        // full one.
                        y += Draw(g, receipt.CustomFooters, y);
                    }
                    if (!isShort) {
                        y += 5;
                        if (!string.IsNullOrEmpty(receipt.Footer)) {
                            y += PrintWrappableText(g, y, receipt.Footer, this.FooterFont);
                        }
                    }
                    // The dotted end line sits 10 pixels below the content, or 40 on short copies,
                    // and Height becomes its position plus 8. Content ending at 400 gives a line
                    // at 410 and a Height of 418.
                    float endLineY = y + (isShort ? 40 : 10);
                    this.Height = (int)(endLineY + PrintDottedLine(g, endLineY));

                    // Watermark
                    if (receipt.IsCopy) {
                        // Copies are stamped with a fixed word, and any receipt watermark text is
                        // drawn as well; both are centred over the new Height.
                        PrintWatermark(g, "COPY");
                    }
                    if (receipt.WaterMark != null) {
                        PrintWatermark(g, receipt.WaterMark);
                    }
                }
            }
            catch (Exception e) { throw e; }
        }
        #endregion

        #region Custom Name Values

        /// <summary>
        /// Walks the list in order and returns only the height it added, measured from the starting
        /// y.
        /// </summary>
        private float Draw(Graphics g, List<NameValue> values, float y = 0)
        {
            float yStart = y; 
            try
            {
                if (values != null)
                {
                    Font boldFont = new Font(this.GeneralFont, FontStyle.Bold);
                    for (int i = 0; i < values.Count; i++)
                    {
                        // Directive names draw a centred title, an italic left-aligned comment, a
                        // blank line one GeneralFont line high, a rule with 3 extra pixels below
                        // it, or a single unwrapped text line. Every other entry becomes a
                        // two-column row, with its name in bold on the left and its value
                        // right-aligned.
                        switch (values[i].Name)
                        {
                            case PRINT_TITLE:
                                y = y + 0;
                                y = y + PrintWrappableText(g, y, values[i].Value, TitleFont);
                                y = y + 0;
                                break;
                            case PRINT_COMMENT:
                                y = y + PrintWrappableText(g, y, values[i].Value, 
                                    new Font(this.GeneralFont, FontStyle.Italic), StringAlignment.Near);
                                break;
                            case LINE_FEED:
                                y = y + GetRowHeight(g, "0", this.GeneralFont, _width);
                                break;
                            case PRINT_LINE:
                                y = y + PrintLine(g, y) + 3;
                                break;
                            case PRINT_DOUBLE_LINE:
                                y = y + PrintDoubleLine(g, y) + 3;
                                break;
                            case PRINT_DOTTED_LINE:
                                y = y + PrintDottedLine(g, y) + 3;
                                break;
                            case PRINT_TEXT_LINE:
                                g.DrawString(values[i].Value, this.GeneralFont, Brushes.Black, 0, y);
                                y = y + this.GeneralFont.GetHeight(g);
                                break;
                            default:
                                y = y + PrintAlignedNameValueText(g, new StringFormat(), y, values[i].Name, values[i].Value, boldFont);
                                break;
                        }
                    }
                }
            }
            catch (Exception e) { throw e; }
            return (y - yStart);
        }
        #endregion
        /// <summary>
        /// Only drops references, after which both printable checks return false and Print or
        /// Display draw nothing. The Graphics objects, fonts and logo are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _pg = null;
            _dg = null;
            _data = null;
        }
    }
}
