/*
 * Two recognition kinds, YOLO and OCR, numbered 0 and 1.
 */
namespace ElfControl.Entitys
{
    public enum AIType
    {
        YOLO,
        OCR
    }
}
