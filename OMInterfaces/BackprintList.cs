/*
 * Identifier, name and output name of one backprint list entry.
 */
namespace OMInterfaces;

public class BackprintList
{
	public Guid? Id { get; set; }
	public string Name { get; set; }
	public string OutputName { get; set; }
}
