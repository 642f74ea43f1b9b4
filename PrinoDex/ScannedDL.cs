namespace PrinoDex
{
    /// <summary>
    /// What one scanned ID gives: its image, its 2D barcode and the largest face found on it.
    /// </summary>
    public class ScannedDL
    {
        public byte[] ScanIdImageByte { get; set; }
        public string ScanIdXmlBarcodeString { get; set; } = string.Empty;
        public int ScanIdRotatedAngle { get; set; }
        public byte[] ScanIdFaceImageByte { get; set; }
        public long FaceImageRectangleArea { get; set; }
    }
}
