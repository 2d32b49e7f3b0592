/*
 * Lists four report measurement kinds: left or right arm, each with or without Abi.
 */
namespace AbpiMdApp.Report {
    public enum ReportMeasurementType {
        LeftArmAbi,
        RightArmAbi,
        LeftArm,
        RightArm
    }
}
