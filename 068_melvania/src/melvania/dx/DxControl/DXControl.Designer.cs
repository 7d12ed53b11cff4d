namespace melvania.dx.DxControl
{
}
