/*
 * Action kinds used by uploads and replies. XML carries the names, so the fixed numbers matter
 * only in code.
 */
namespace Jaltedex.Communication
{
    public enum ClientActionType
    {
        GetPanelDetails = 0,
        GetBarcodes = 1,
        GetParameters = 2,
        SetDateTime = 3,
        SetParameters = 4,
        UpdatePanelMember = 5,
        UpdateConfigFile = 6,
        EmptyClicker = 7,
        OpenWeb = 8,
    }
}
