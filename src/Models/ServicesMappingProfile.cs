/*
 * An AutoMapper profile whose constructor adds no mappings, so it contributes none.
 */
using AutoMapper;
using Mitevex.ResourceManagement.Domain.Entities;

namespace Mitevex.ResourceManagement.Models
{
    public class ServicesMappingProfile : Profile
    {
        public ServicesMappingProfile()
        {
        }
    }
}
