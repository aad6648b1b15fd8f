namespace GalvaTro.Models.Base
{
    /// <summary>
    /// Answer of the program's web services: the payload sits under "data".
    /// </summary>
    public class Res<T>
    {
        public T Data { get; set; }
    }
}
