/*
 * Generic holder contract: read or replace content, get origin object.
 */
namespace Evvanor.VR.Business.Sandbox
{
	public interface ISandboxObjectContainer<T>
	{
		T GetContent();
		void SetContent(T newContent);
		T GetOriginObject();
	}
}
