using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FblSyncTool;
