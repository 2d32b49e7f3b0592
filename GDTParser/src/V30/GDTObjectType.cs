using System;
using System.Collections.Generic;
using System.Linq;

namespace GDTParser.V30
{
    /// <summary>
    /// A static class which holds information about the types of objects known by the GDT Standard
    /// </summary>
    public static class GDTObjectType
    {
        /// <summary>
        /// Contains tells you if the string passed is a known object type in a static way
        /// </summary>
        /// <param name="Arg"></param>
        /// <returns></returns>
        public static bool Contains(string Arg)
        {
            // The comparison is ordinal and case-sensitive, so a differently capitalised name
            // counts as unknown.
            return Headers.Contains(Arg);
        }

        /// <summary>
        /// 未知
        /// </summary>
        public static readonly string Unknown = "";
        /// <summary>
        /// 抬头数据
        /// </summary>
        public static readonly string Header = "Obj_Kopfdaten";
        /// <summary>
        /// 抬头数据
        /// </summary>
        public static readonly string Header_English = "Obj_header_data";
        /// <summary>
        /// 病人
        /// </summary>
        public static readonly string Patient = "Obj_Patient";
        /// <summary>
        /// 基础诊断
        /// </summary>
        public static readonly string BasicDiagnostics = "Obj_Basisdiagnostik";
        /// <summary>
        /// 基础诊断
        /// </summary>
        public static readonly string BasicDiagnostics_English = "Obj_basic-diagnostics";
        /// <summary>
        /// 申请
        /// </summary>
        public static readonly string Request = "Obj_Anforderung";
        /// <summary>
        /// 申请
        /// </summary>
        public static readonly string Request_English = "Obj_request";
        /// <summary>
        /// 检验结果
        /// </summary>
        public static readonly string LabResults = "Obj_Laborergebnis";
        /// <summary>
        /// 检验结果
        /// </summary>
        public static readonly string LabResults_English = "Obj_lab_results";
        /// <summary>
        /// 附件
        /// </summary>
        public static readonly string Annex = "Obj_Anhang";
        /// <summary>
        /// 附件
        /// </summary>
        public static readonly string Annex_English = "Obj_annex";

        /// <summary>
        /// Each block type has a German and an English name, and both are accepted when parsing.
        /// </summary>
        private static readonly List<String> Headers = new List<string>() { Header, Header_English, Patient, BasicDiagnostics, BasicDiagnostics_English, Request, Request_English, LabResults, LabResults_English, Annex, Annex_English};

    }
}
