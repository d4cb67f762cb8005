/*
 * Wraps a data object as a text entity with a start and end index. Subclasses override three
 * hooks: how the entity's text is rewritten inside a larger string, whether the entity counts as
 * valid, and which remote resource it points to.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Twitter
{
    public interface ITwitterEntity
    {
        string Replace(string original);
        bool IsValid();
        string GetRemoteResource();

    }

    public abstract class TwitterEntity<T> : SFSObjectWrapper<T>, ITwitterEntity where T : TwitterEntity<T>
    {
        public TwitterEntity(object obj) : base(obj) { }

        public string Text { get { return GetString("text", string.Empty); } }

        public int Start { get { return GetInt("start", 0); } }

        public int End { get { return GetInt("end", 0); } }

        public virtual string Replace(string original)
        {
            // Removes every occurrence of Text in the string, not only the span from Start to End.
            return string.IsNullOrEmpty(Text) ? original : original.Replace(Text, string.Empty);
        }

        public virtual bool IsValid()
        {
            return !string.IsNullOrEmpty(Text);
        }

        public virtual string GetRemoteResource()
        {
            return string.Empty;
        }
    }
}
