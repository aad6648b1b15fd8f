namespace ElfControl.Entitys
{
    /// <summary>
    /// A combo box item: the value and its display text.
    /// </summary>
    public class ComboBoxEntity<T>
    {
        public T Value { get; set; }
        public string Display { get; set; }
    }
}
