/*
 * Rejects a batch-number field whose text is exactly "TBD" by throwing ValidationFailedException
 * with a localized message. The comparison is case-sensitive, so "tbd" or any other text passes.
 */
using Android.App;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Exceptions;
using Logistik.Erp.Figurator.Fragments;

namespace Logistik.Validator;

public static class BatchAndSerialValidator
{

	public static void ValidateAndThrow(BatchAndSerialNumberFragment batchAndSerialNumberFragment)
	{
		if (batchAndSerialNumberFragment.batchNumberAC.Text == "TBD")
		{
			throw new ValidationFailedException(Application.Context.Resources.GetString(Resource.String.validation_batchnumber));
		}
	}
}
