/*
 * Direction for comparing drive progress: above or below.
 */
namespace Syvelio.Authoring.Predicates.Interaction.Drive;

public enum ProgressComparator
{
    Above, 
    Below
}
