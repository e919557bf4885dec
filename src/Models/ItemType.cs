/*
 * Four item kinds: Texte, Image, Titre and Verbatim, numbered from zero.
 */
namespace RadiologyMeasurements.Models
{
	public enum ItemType {
		Texte, Image, Titre, Verbatim
	};
}
