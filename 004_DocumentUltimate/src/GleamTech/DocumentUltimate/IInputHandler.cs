/*
 * Single-method contract that returns a StreamResult for reading an input file with options.
 */
namespace GleamTech.DocumentUltimate
{
	public interface IInputHandler
	{
		StreamResult OpenRead(string inputFile, InputOptions inputOptions);
	}
}
