/*
 * Declares callback signatures for passing configuration names, a new work angle, zero events and
 * arbitrary objects.
 */
namespace QuabeVel
{
    public delegate void CreateUserConfiguration(string s);
    public delegate void LoadUserConfiguration(string s);
    public delegate void OnWorkAngleSetDelegate(double newang);
    public delegate void OnSetZeroDelegate();
    public delegate void IObjectCB (object ob);
}
