/*
 * Transfer target choices; WizardFrame's TransferOption starts at eNone.
 */
namespace TransferUtility.UI
{
    public enum TransferTo
    {
        eDC = 0,
        eRC = 1,
        eNone = 2,
    }
}
