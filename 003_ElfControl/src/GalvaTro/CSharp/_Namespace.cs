namespace GalvaTro.CSharp
{
}
