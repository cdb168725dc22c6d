/*
 * Record grouping a string list, a path, two flags and a latency.
 */
using System.Collections.Generic;

namespace LantaVia.ApiService.NetworkModels;
/// <summary>
/// min_latency_in_ms is 150 unless the caller passes another value.
/// </summary>
public record BurlConfig(List<string> alternate_burl_list, string test_path, bool log_to_server, bool burl_check_enabled, int min_latency_in_ms = 150);
