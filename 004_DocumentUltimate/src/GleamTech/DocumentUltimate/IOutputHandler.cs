/*
 * Single-method contract that returns a StreamResult for writing the current output file within a
 * conversion context.
 */
namespace GleamTech.DocumentUltimate
{
	public interface IOutputHandler
	{
		StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext);
	}
}
