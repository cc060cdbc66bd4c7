/*
 * Disposable store of Section objects, loaded from a path and edited by name or instance; Load
 * returns a bool.
 */
using System;

namespace SOLRELIO.Configuration
{
    public interface IConfiguration: IDisposable
    {
        void AddSection(Section section);

        Section GetSection(string sectionName);

        bool HasSection(string sectionName);

        void RemoveSection(Section section);

        void RemoveSection(string sectionName);

        bool Load(string path);
    }
}
