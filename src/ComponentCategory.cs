/*
 * Lists the categories that integration components are grouped into.
 */
namespace LibraGH.Integration {
	public enum ComponentCategory : byte {
		Domain,
		ForceSet,
		IsoVist,
		Model,
		Transform,
		Xploration,
		Xport,
		Xprocessing
	}
}
