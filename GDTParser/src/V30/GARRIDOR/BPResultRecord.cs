/*
 * Bundles header, request, patient, lab result and annex objects into one GDTRecord for
 * transmission of examination data. Each object is converted to a GDTObject once, in the
 * constructor. ToGDTMessage then serialises that stored record, so later changes to the objects do
 * not reach the message.
 */
using System;
using System.Collections.Generic;

namespace GDTParser.V30.GARRIDOR
{
    public class BPResultRecord
    {
        private readonly GDTRecord GDTRecord;

        PatientObject Patient { get; set; }
        HeaderObject Header { get; set; }
        LabResultObject BPResult { get; set; }
        RequestObject Request { get; set; }
        AnnexObject Annex { get; set; }

        public BPResultRecord(PatientObject patient, HeaderObject header, LabResultObject labresult, RequestObject request, AnnexObject annex)
        {
            // All five parts are required; any null aborts construction before a record is built.
            if (patient == null || header == null || labresult == null || request == null || annex == null)
            {
                throw new ArgumentNullException("One of the arguments was null.");
            }
            this.Patient = patient;
            this.Header = header;
            this.BPResult = labresult;
            this.Request = request;
            this.Annex = annex;

            GDTRecord = new GDTRecord(GDTRecordType.TransmissionOfExaminationData);
            // The list order here (header, request, patient, result, annex) is the order in which
            // the objects are added to the record.
            GDTRecord.DiscoveredObjects.AddRange(new List<GDTObject>() { header.ToGDTObject(), request.ToGDTObject(), patient.ToGDTObject(), BPResult.ToGDTObject(), Annex.ToGDTObject() });
        }

        public string ToGDTMessage() => GDTRecord.ToMessage();
    }
}
