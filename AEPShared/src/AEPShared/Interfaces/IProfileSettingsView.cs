/*
 * Contract for a profile settings view: fill controls from a Profile, write them back, and
 * validate.
 */
namespace AEPShared.Interfaces
{
    public interface IProfileSettingsView
    {
        void SetControlValues(Profile profile);
        void GetControlValues(Profile profile);
        bool IsValid();
    }
}
