/*
 * Declares code tables as enums with no logic. GDTFieldCode pairs field names with numeric field
 * codes, GDTRecordType lists record types, and Gender and InsuranceType list coded patient values.
 */
using System.Runtime.CompilerServices;


namespace GDTParser.V30
{
    /// <summary>
    /// Some names share a value: RequestDataTestIdentifier and LabResultTestIdentifier are both
    /// 8410, and RequestDataTimeOfCollection and LabResultTimeOfCollection are both 8439. Turning
    /// such a value into a name with ToString or Enum.GetName returns one of the sharing names with
    /// no fixed choice, so compare values rather than names.
    /// </summary>
    public enum GDTFieldCode
    {
        /// <summary>
        /// Lies outside every listed code, so it can mark a field code with no matching member.
        /// </summary>
        Unknown = -1,

        RecordIdentifier = 8000,
        RecordEnd = 8202,
        LengthOfRecord = 8100,

        ObjectIdentifier = 8299,
        GDTReceiverID = 8315,
        GDTSenderID = 8316,

        DateOfCreation = 9103,
        CharacterSet = 9206,
        GDTVersion = 9218,

        SoftwareEngineer = 102,
        Software = 103,
        ReleaseStage = 132,

        ObjectIdentifierEnd = 8201,

        PatientID = 3000,
        PatientNamePrefix = 3100,
        PatientName = 3101,
        PatientFirstName = 3102,
        PatientDateOfBirth = 3103,
        PatientTitle = 3104,
        PatientHealthInsuranceID = 3105,
        PatientFullResidence = 3106,
        PatientHomeStreet = 3107,
        PatientInsuranceType = 3108,
        PatientGender = 3110,
        PatientPostalCode = 3112,
        PatientHometown = 3113,
        PatientResidenceCountryCode = 3114,
        PatientHealthInsuranceArea = 3116,
        PatientHealthInsuranceNumber = 3119,
        PatientCellphoneNumber = 3618,
        PatientEmailAddress = 3619,
        PatientPhoneNumber = 3626,

        PatientNativeLanguage = 3628,
        PatientHeight = 3622,
        PatientWeight = 3623,
        PatientRiskFactors = 3654,
        PatientAllergies = 3656,
        PatientAccidents = 3658,
        PatientSurgeries = 3660,
        PatientAnamnesis = 3662,
        PatientNumberOfDeliveries = 3664,
        PatientNumberOfChildren = 3666,
        PatientNumberOfPregnancies = 3668,
        PatientPermanentTherapy = 3670,
        PatientFollowUpAppointment = 3672,
        PatientEmergencyLabel = 3678,

        RequestDataDayOfStorage = 6200,
        RequestDataTimeOfTreatmentElicitation = 6201,
        RequestDataRequestIdentifier = 8310,
        RequestDataDeviceAndProcessMap = 8402,
        RequestDataTestIdentifier = 8410,
        RequestDataDateOfCollection = 8432,
        RequestDataTimeOfCollection = 8439,

        LabResultTestIdentifier = 8410,
        LabResultTestLabel = 8411,
        LabResultTestOID = 8412,
        LabResultDeviceID = 8413,
        LabResultSampleIdentifier = 8428,
        LabResultSampleIndex = 8429,
        LabResultSampleLabel = 8430,
        LabResultSampleSpecification = 8431,
        LabResultDataStreamUnits = 8437,
        LabResultDataStream = 8438,
        LabResultTestStatus = 8418,
        LabResultResultValue = 8420,
        LabResultUnit = 8421,
        LabResultTimeOfCollection = 8439,
        LabResultNormalValueText = 8460,
        LabResultNormalValueLowerBound = 8461,
        LabResultNormalValueUpperBound = 8462,
        LabResultTestRelatedNotes = 8470,
        LabResultResultsText = 8480,

        AnnexFileArchivingLabel = 6302,
        AnnexFileFormat = 6303,
        AnnexFileContentDescription = 6304,
        AnnexFilePath = 6305,
        AnnexFileContentBase64 = 6329
    }

    /// <summary>
    /// Like GDTFieldCode, it uses -1 for Unknown. The values are integers, while the V21 message
    /// classes hold the same numbers as strings, e.g. "6302", so moving between them needs parsing.
    /// </summary>
    public enum GDTRecordType
    {
        Unknown = -1,

        RequestMasterData = 6300,
        TransmissionOfMasterData = 6301,
        RequestNewExamination = 6302,
        CancelRequestedExamination = 6303,
        TransmissionOfExaminationData = 6310
    }

    /// <summary>
    /// Unknown is 0, the default value of an uninitialised Gender, so an unset value reads as
    /// Unknown.
    /// </summary>
    public enum Gender
    {
        Unknown = 0,

        Male = 1,
        Female = 2
    }

    /// <summary>
    /// No member has value 0, so default(InsuranceType) is an unnamed value whose ToString gives
    /// "0".
    /// </summary>
    public enum InsuranceType
    {
        Member = 1,
        FamilyInsurance = 3,
        Pensioner = 5
    }
}
