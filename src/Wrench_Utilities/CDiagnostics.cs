using System.Diagnostics;
using System.Runtime.CompilerServices;
using Wrench_Shared;

namespace Wrench_Utilities
{
    /// <summary>Writes a trace line for each diagnosed step: the calling method and its trigger.</summary>
    public class CDiagnostics
    {
        private CBaton moBaton;

        public CDiagnostics(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        public void WrenchDiagnosis(CEnumerator.DiagnosisTrigger eTrigger = default, [CallerMemberName] string sCaller = "")
        {
            Trace.WriteLine("Wrench diagnosis: " + sCaller + " (" + eTrigger + ") user " + moBaton.iUserId);
        }
    }
}
