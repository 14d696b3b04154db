/*
 * Removes each inaccurate-line warning from a transaction's failures and leaves every other
 * failure message for Revit's normal handling.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TalriTor.Catalogues.Commands.Cadastre
{
  public class InaccurateLine : IFailuresPreprocessor
  {
    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
    {
      IList<FailureMessageAccessor> fmas = failuresAccessor.GetFailureMessages();
      foreach (FailureMessageAccessor fma in fmas)
      {
        FailureDefinitionId failureDefId = fma.GetFailureDefinitionId();
        if (failureDefId == BuiltInFailures.InaccurateFailures.InaccurateLine)
        {
          failuresAccessor.DeleteWarning(fma);
        }
      }
      // Continue is returned even when nothing was deleted, so any remaining failures go through
      // Revit's usual processing.
      return FailureProcessingResult.Continue;
    }
  }
}
