/*
 * Declares the contracts between Core and its host: drawing targets and batches, effect playback,
 * integer state storage, pooled transforms, target visitors, binding lookup and logging.
 */
using Geometry;

namespace Core
{
	public interface IPoseTarget
	{
		Vector2 Size { get; }
		void Draw(int slot, ITransform transform, Color32 color);
	}

	public interface IEffectHost
	{
		int Start(string name, float volume, LoadOptions options);
		void Stop();
		IPoseTarget CreateGlyph(int index, char key);
		void Reset();
		void Update();
		void Release();
	}

	public interface IStateStore
	{
		int Read(string key, int defaultValue);
		void Write(string key, int value, int flags);
	}

	public interface IDrawable
	{
		/// <summary>
		/// MatrixPool.Scoped passes this to its callbacks, which call GetTransform once for each
		/// temporary transform they need.
		/// </summary>
		ITransform GetTransform();
	}

	public interface IBatch
	{
		void SetSize(Vector2 size);
		void SetOffset(Vector2 offset);
		void SetTexture(TextureBase source);
		void Draw(int layer, ITransform transform, Color32 color);
		void Draw(int layer, ITransform transform, Color32 color, ITransform textureTransform);
		void Dispose();
	}

	internal interface IVisitor
	{
		void Visit(Target target);
	}

	internal interface IBindingProvider
	{
		IBlendable GetBinding(EffectType type);
	}

	public interface ILogger
	{
		void Log(string message);
	}
}
