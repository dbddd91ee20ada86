/*
 * Groups a resolution's manager, responsible executor, intermediate results and executor list with
 * its text, dates, result, signatures and attached files; nothing here computes or validates
 * anything.
 */
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class Resolution
    {
        public ResolutionIntermediateResults resolutionIntermediateResults { get; set; }
        public ResponsibleManager responsibleManager { get; set; }
        public ResponsibleExecutor responsibleExecutor { get; set; }
        public string content { get; set; }
        /// <summary>
        /// Null until assigned, since no list is created by default.
        /// </summary>
        public List<Executor> executor { get; set; }
        public string resolutionDirectionDate { get; set; }
        public string resolutionExecutionDate { get; set; }
        public string resolutionResult { get; set; }
        public string startSignature { get; set; }
        public string endSignature { get; set; }
        /// <summary>
        /// Set apart from ResolutionFiles, and nothing here keeps the two in step.
        /// </summary>
        public UploadFile ResolutionFile { get; set; }
        public List<UploadFile> ResolutionFiles { get; set; }

    }
}
