/*
 * Holds one file version's title, URL, author, comments and creation text in separate
 * TextBuilders, plus an integer index; each is read and replaced through paired methods with no
 * checks between them.
 */
using System;

namespace SharePointConnector {

    internal class FileVersionInfo {

        /// <summary>
        /// Starts at 0 and changes only through SetIndex.
        /// </summary>
        private int index;
        private readonly TextBuilder title = new TextBuilder();
        private readonly TextBuilder url = new TextBuilder();
        private readonly TextBuilder author = new TextBuilder();
        private readonly TextBuilder comments = new TextBuilder();
        private readonly TextBuilder created = new TextBuilder();

        public FileVersionInfo() {
            index = 0;
        }

        /// <summary>
        /// Getters return the builder's current text and setters pass the value to TextBuilder.Set,
        /// so an instance stays mutable after it is filled.
        /// </summary>
        public string Title() {
            return title.GetText();
        }

        public string Url() {
            return url.GetText();
        }

        public string Author() {
            return author.GetText();
        }

        public string Comments() {
            return comments.GetText();
        }

        public string Created() {
            return created.GetText();
        }

        public int Index() {
            return index;
        }

        public void SetTitle(string value) {
            title.Set(value);
        }

        public void SetUrl(string value) {
            url.Set(value);
        }

        public void SetAuthor(string value) {
            author.Set(value);
        }

        public void SetComments(string value) {
            comments.Set(value);
        }

        public void SetCreated(string value) {
            created.Set(value);
        }

        public void SetIndex(int value) {
            index = value;
        }

    }

}
