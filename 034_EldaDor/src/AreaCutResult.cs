/*
 * Groups the markups affected by a cut into three lists. The lists start empty and can be
 * reassigned only inside the class, but callers fill them directly.
 */
using System.Collections.Generic;

namespace EldaDor {
    public sealed class AreaCutResult {
        public AreaCutResult() {
            Changed = new List<MarkupModel>();
            Added = new List<KeyValuePair<MarkupModel, MarkupModel>>();
            FullyCovered = new List<MarkupModel>();
        }

        public List<MarkupModel> Changed { get; private set; }
        public List<KeyValuePair<MarkupModel, MarkupModel>> Added { get; private set; }
        public List<MarkupModel> FullyCovered { get; private set; }
    }
}
